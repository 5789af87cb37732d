// Stand-in replacement for the SharpSerializer library (Polenter.Serialization), which no registry serves.
// A binary serializer of its own format: every value is written as its type, named through the settings'
// ITypeNameConverter, followed by its content, so that values come back with their exact types.
//   value      := type content          (no content when the type is described as null)
//   type       := 0 name                (the converter's name of the type)
//               | 1 name count type*    (a generic type whose arguments are generic or arrays themselves:
//                                        its definition closed over object, then its arguments)
//               | 2 type                (an array of such a type: its element type)
//   content    := primitives, DateTime (kind, ticks), Guid, TimeSpan and enums as BinaryWriter writes them;
//                 byte[] as length and bytes; arrays and lists as count and values; dictionaries as count
//                 and key/value pairs; other objects as count and (name, value) of their public
//                 read/write properties.
// No state is kept between or during calls beyond the settings, so one instance serves concurrent calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization
{
    /// <summary>
    /// The settings give this stub only their type name converter. Strings are always UTF-8 here,
    /// and there is a single format. SharpSerializer also takes the encoding and the binary mode
    /// (size-optimized or burst) from its binary settings.
    /// </summary>
    public class SharpSerializer
    {
        private const byte NamedType = 0;
        private const byte ComposedGenericType = 1;
        private const byte ComposedArrayType = 2;

        private readonly SharpSerializerBinarySettings settings;

        public SharpSerializer(SharpSerializerBinarySettings settings)
        {
            this.settings = settings;
        }

        private ITypeNameConverter Converter
        {
            get { return settings.AdvancedSettings.TypeNameConverter; }
        }

        public void Serialize(object data, Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
            {
                WriteValue(writer, data);
            }
        }

        public object Deserialize(Stream stream)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true))
            {
                return ReadValue(reader);
            }
        }

        // Names such as List<Dictionary<string, object>> nest brackets and assembly names, which a converter
        // that parses the full name may not read back; such types are sent as their parts instead.
        private static bool IsComposite(Type type)
        {
            return type.IsGenericType || type.IsArray;
        }

        private void WriteType(BinaryWriter writer, Type type)
        {
            if (type != null && type.IsArray && IsComposite(type.GetElementType()))
            {
                writer.Write(ComposedArrayType);
                WriteType(writer, type.GetElementType());
            }
            else if (type != null && type.IsConstructedGenericType && type.GenericTypeArguments.Any(IsComposite))
            {
                Type[] arguments = type.GenericTypeArguments;
                Type closedOverObject = type.GetGenericTypeDefinition().MakeGenericType(arguments.Select(a => typeof(object)).ToArray());
                writer.Write(ComposedGenericType);
                writer.Write(Converter.ConvertToTypeName(closedOverObject));
                writer.Write((byte) arguments.Length);
                foreach (Type argument in arguments)
                    WriteType(writer, argument);
            }
            else
            {
                writer.Write(NamedType);
                writer.Write(Converter.ConvertToTypeName(type));
            }
        }

        private Type ReadType(BinaryReader reader)
        {
            switch (reader.ReadByte())
            {
                case ComposedArrayType:
                    return ReadType(reader).MakeArrayType();
                case ComposedGenericType:
                    Type definition = Converter.ConvertToType(reader.ReadString()).GetGenericTypeDefinition();
                    var arguments = new Type[reader.ReadByte()];
                    for (int i = 0; i < arguments.Length; i++)
                        arguments[i] = ReadType(reader);
                    return definition.MakeGenericType(arguments);
                default:
                    return Converter.ConvertToType(reader.ReadString());
            }
        }

        /// <summary>
        /// This stub has no attribute check, so properties marked with ExcludeFromSerialization are
        /// written and read like any other. SharpSerializer skips them.
        /// </summary>
        private static List<PropertyInfo> GetProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToList();
        }

        private void WriteValue(BinaryWriter writer, object value)
        {
            Type type = value == null ? null : value.GetType();
            WriteType(writer, type);
            if (value == null)
                return;

            if (type.IsEnum)
            {
                writer.Write(Convert.ToInt64(value));
                return;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: writer.Write((string) value); return;
                case TypeCode.Boolean: writer.Write((bool) value); return;
                case TypeCode.Char: writer.Write((ushort) (char) value); return;
                case TypeCode.SByte: writer.Write((sbyte) value); return;
                case TypeCode.Byte: writer.Write((byte) value); return;
                case TypeCode.Int16: writer.Write((short) value); return;
                case TypeCode.UInt16: writer.Write((ushort) value); return;
                case TypeCode.Int32: writer.Write((int) value); return;
                case TypeCode.UInt32: writer.Write((uint) value); return;
                case TypeCode.Int64: writer.Write((long) value); return;
                case TypeCode.UInt64: writer.Write((ulong) value); return;
                case TypeCode.Single: writer.Write((float) value); return;
                case TypeCode.Double: writer.Write((double) value); return;
                case TypeCode.Decimal: writer.Write((decimal) value); return;
                case TypeCode.DateTime:
                    var dateTime = (DateTime) value;
                    writer.Write((byte) dateTime.Kind);
                    writer.Write(dateTime.Ticks);
                    return;
            }

            if (value is Guid)
            {
                writer.Write(((Guid) value).ToByteArray());
            }
            else if (value is TimeSpan)
            {
                writer.Write(((TimeSpan) value).Ticks);
            }
            else if (value is byte[])
            {
                var bytes = (byte[]) value;
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is IDictionary)
            {
                var dictionary = (IDictionary) value;
                writer.Write(dictionary.Count);
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteValue(writer, entry.Key);
                    WriteValue(writer, entry.Value);
                }
            }
            else if (value is IList)
            {
                var list = (IList) value;
                writer.Write(list.Count);
                foreach (object item in list)
                    WriteValue(writer, item);
            }
            else
            {
                List<PropertyInfo> properties = GetProperties(type);
                writer.Write(properties.Count);
                foreach (PropertyInfo property in properties)
                {
                    writer.Write(property.Name);
                    WriteValue(writer, property.GetValue(value, null));
                }
            }
        }

        private object ReadValue(BinaryReader reader)
        {
            Type type = ReadType(reader);
            if (type == null)
                return null;

            if (type.IsEnum)
                return Enum.ToObject(type, reader.ReadInt64());

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String: return reader.ReadString();
                case TypeCode.Boolean: return reader.ReadBoolean();
                case TypeCode.Char: return (char) reader.ReadUInt16();
                case TypeCode.SByte: return reader.ReadSByte();
                case TypeCode.Byte: return reader.ReadByte();
                case TypeCode.Int16: return reader.ReadInt16();
                case TypeCode.UInt16: return reader.ReadUInt16();
                case TypeCode.Int32: return reader.ReadInt32();
                case TypeCode.UInt32: return reader.ReadUInt32();
                case TypeCode.Int64: return reader.ReadInt64();
                case TypeCode.UInt64: return reader.ReadUInt64();
                case TypeCode.Single: return reader.ReadSingle();
                case TypeCode.Double: return reader.ReadDouble();
                case TypeCode.Decimal: return reader.ReadDecimal();
                case TypeCode.DateTime:
                    var kind = (DateTimeKind) reader.ReadByte();
                    return new DateTime(reader.ReadInt64(), kind);
            }

            if (type == typeof(Guid))
                return new Guid(reader.ReadBytes(16));
            if (type == typeof(TimeSpan))
                return new TimeSpan(reader.ReadInt64());
            if (type == typeof(byte[]))
                return reader.ReadBytes(reader.ReadInt32());

            if (type.IsArray)
            {
                // This stub creates only one-dimensional arrays. A multidimensional array is
                // written as its flat element count and its elements in row order, so a 2×3 array
                // comes back as a one-dimensional array of 6 elements. SharpSerializer keeps the
                // dimensions.
                var array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(ReadValue(reader), i);
                return array;
            }

            object result = Activator.CreateInstance(type, nonPublic: true);
            int count = reader.ReadInt32();
            if (result is IDictionary)
            {
                for (int i = 0; i < count; i++)
                {
                    object key = ReadValue(reader);
                    ((IDictionary) result).Add(key, ReadValue(reader));
                }
            }
            else if (result is IList)
            {
                for (int i = 0; i < count; i++)
                    ((IList) result).Add(ReadValue(reader));
            }
            else
            {
                List<PropertyInfo> properties = GetProperties(type);
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    object propertyValue = ReadValue(reader);
                    PropertyInfo property = properties.FirstOrDefault(p => p.Name == name);
                    if (property != null)
                        property.SetValue(result, propertyValue, null);
                }
            }
            return result;
        }
    }
}
