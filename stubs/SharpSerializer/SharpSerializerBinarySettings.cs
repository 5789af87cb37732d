// Stand-in replacement for the SharpSerializer library (Polenter.Serialization), which no registry serves:
// the settings of the binary serializer, holding the converter that names types on the wire.
using System;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization
{
    public enum BinarySerializationMode
    {
        SizeOptimized
    }

    public class SharpSerializerBinarySettings
    {
        public SharpSerializerBinarySettings(BinarySerializationMode mode)
        {
            Mode = mode;
            AdvancedSettings = new AdvancedBinarySettings();
        }

        public BinarySerializationMode Mode { get; set; }

        public AdvancedBinarySettings AdvancedSettings { get; private set; }
    }

    public class AdvancedBinarySettings
    {
        public AdvancedBinarySettings()
        {
            TypeNameConverter = new AssemblyQualifiedTypeNameConverter();
        }

        public ITypeNameConverter TypeNameConverter { get; set; }

        // Used until a caller sets its own converter.
        private class AssemblyQualifiedTypeNameConverter : ITypeNameConverter
        {
            public string ConvertToTypeName(Type type)
            {
                return type == null ? "null" : type.AssemblyQualifiedName;
            }

            public Type ConvertToType(string typeName)
            {
                return typeName == "null" ? null : Type.GetType(typeName, throwOnError: true);
            }
        }
    }
}
