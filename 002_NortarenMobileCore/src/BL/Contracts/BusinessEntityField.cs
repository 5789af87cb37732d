/*
 * One named slot of an entity: Type is the CLR type that stored values are converted to when read
 * from the database, Value holds the current value, and LinkedCollection is only stored.
 */
using System;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    public class BusinessEntityField : IBusinessEntityField
    {
        public BusinessEntityField(string name, Type type, string linkedCollection)
        {
            Name = name;
            Type = type;
            LinkedCollection = linkedCollection;
        }

        public string Name { get; set; }

        public Object Value { get; set; }

        public Type Type { get; set; }

        public string LinkedCollection { get; set; }
    }
}
