/*
 * Describes one named entity field: its value, its declared Type and a LinkedCollection name.
 */
using System;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    public interface IBusinessEntityField
    {
        string Name { get; set; }

        Object Value { get; set; }

        Type Type { get; set; }

        string LinkedCollection { get; set; }
    }
}
