/*
 * Supplies one lazily created SharpSerializer configured for size-optimized binary output. Its
 * type-name converter writes each type's full name and resolves names back through a TypeResolver,
 * using the literal "null" for a missing type.
 */
using System;
using Polenter.Serialization;
using Polenter.Serialization.Advanced.Serializing;

namespace Nortaren.Mobile.Core.SAL
{
    public static class SerializerHelper
    {
        private static SharpSerializer serializer;

        
        public static SharpSerializer Serializer
        {
            get
            {
                // The serializer is created on first access, and every later call returns that
                // same instance.
                if (serializer == null)
                {
                    var binSettings = new SharpSerializerBinarySettings(BinarySerializationMode.SizeOptimized);
                    binSettings.AdvancedSettings.TypeNameConverter = new FullNameTypeNameConverter();

                    serializer = new SharpSerializer(binSettings);
                }

                return serializer;
            }
        }


        public class FullNameTypeNameConverter : ITypeNameConverter
        {
            private const string NullDecriptor = "null";
            private readonly TypeResolver typeResolver = new TypeResolver();

            public Type ConvertToType(string typeName)
            {
                // This matches the "null" marker that ConvertToTypeName writes for a null type, so
                // a missing type survives the round trip.
                if (typeName == NullDecriptor) return null;

                return typeResolver.ResolveType(typeName);
            }

            public string ConvertToTypeName(Type type)
            {
                // FullName leaves out the assembly name, so reading the data back depends on
                // TypeResolver finding the type by this name alone.
                if (type != null) return type.FullName;

                return NullDecriptor;
            }
        }
    }
}
