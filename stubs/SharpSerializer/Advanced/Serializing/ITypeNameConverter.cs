// Stand-in replacement for the SharpSerializer library (Polenter.Serialization), which no registry serves:
// the contract by which the serializer names the type of every value it writes, and finds it again.
using System;

namespace Polenter.Serialization.Advanced.Serializing
{
    public interface ITypeNameConverter
    {
        string ConvertToTypeName(Type type);

        Type ConvertToType(string typeName);
    }
}
