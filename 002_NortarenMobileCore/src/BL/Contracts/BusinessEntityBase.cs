/*
 * An entity row that keeps its ID apart from its values, which sit in named fields built from an
 * entity manifest. The typed readers convert a field's stored object to the requested type through
 * ConvertValue. Each reader handles an unknown field, a null value or a failed conversion in its
 * own way.
 */
using System;
using QuaroLin.Nortaren.DataManifest;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    public class BusinessEntityBase : IBusinessEntity
    {
        public BusinessEntityBase()
        {
            Fields = new BuisinessEntityFieldCollection();
        }

        /// <summary>
        /// Creates one field per manifest field, in manifest order, each with a null Value until a
        /// query or a caller fills it; a manifest that repeats a field name makes Add throw.
        /// </summary>
        public BusinessEntityBase(EntityManifest manifest) : this()
        {
            CollectionName = manifest.InternalName;
            foreach (var field in manifest.Fields)
            {
                Fields.Add(new BusinessEntityField(field.Name, field.Type, field.LinkedCollection));
            }
        }

        public long ID { get; set; }

        public BuisinessEntityFieldCollection Fields { get; set; }

        public string CollectionName { get; protected set; }

        /// <summary>
        /// Returns false, with value left at default, for an empty name, an unknown field, a null
        /// stored value or a conversion that throws, so callers can test without try/catch.
        /// </summary>
        public bool TryGetValue<T>(string fieldName, out T value)
        {
            value = default(T);
            if (string.IsNullOrEmpty(fieldName) || !Fields.Contains(fieldName))
                return false;
            var raw = Fields[fieldName].Value;
            if (raw == null)
                return false;
            try
            {
                value = (T)ConvertValue(raw, typeof(T));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CheckValue(string fieldName, object value)
        {
            // Uses object.Equals, so the type must match as well as the number: a stored boxed int
            // 1 does not equal a long 1.
            return Fields.Contains(fieldName) && Equals(Fields[fieldName].Value, value);
        }

        public T GetValueOrDefault<T>(string fieldName)
        {
            T value;
            return TryGetValue(fieldName, out value) ? value : default(T);
        }

        /// <summary>
        /// Unlike TryGetValue, this throws for an unknown field name and for a failed conversion;
        /// only a null stored value falls back to default.
        /// </summary>
        public T GetValue<T>(string fieldName)
        {
            var raw = Fields[fieldName].Value;
            return raw == null ? default(T) : (T)ConvertValue(raw, typeof(T));
        }

        /// <summary>
        /// Nullable targets are unwrapped first. A stored long 5 read as int? converts through
        /// ChangeType to 5, a string is parsed to an enum by name, and a number becomes an enum
        /// through ToObject.
        /// </summary>
        private static object ConvertValue(object raw, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(raw))
                return raw;
            if (type.IsEnum)
                return raw is string ? Enum.Parse(type, (string)raw) : Enum.ToObject(type, raw);
            return Convert.ChangeType(raw, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
