using System;
using System.Linq;

namespace Nortaren.Mobile.Core.BL.Contracts
{
    public enum CollectionTypes
    {
        Unknown = 0,
        Metadata,
        Events,
        Participants,
        Areas,
        Catalog,
        News,
        Tags,
        InfoPages
    };

    public interface IBusinessEntity
    {
        long ID { get; set; }

        BuisinessEntityFieldCollection Fields { get; set; }

        string CollectionName { get; }

        /// <summary>
        /// Try get value of specified field from fields collection
        /// </summary>
        /// <typeparam name="T">Type of value you want to retrieve from field</typeparam>
        /// <param name="fieldName">Name of field you want to extract value</param>
        /// <param name="value">Output parameter of value if found or defult value</param>
        /// <returns>True if requested type matches with real type of field. False if value cannot be cast to enumerated reprezentation, fieldName is null or empty or doesn't specify any field in collection</returns>
        bool TryGetValue<T>(string fieldName, out T value);

        /// <summary>
        /// Check if supplied value is same as value in fields collection
        /// </summary>
        /// <param name="fieldName">Name of field for comparing</param>
        /// <param name="value">Object which will be compared with value in fields collection</param>
        /// <returns>True if values are equal otherwise is retured false</returns>
        bool CheckValue(string fieldName, object value);

        T GetValueOrDefault<T>(string fieldName);

        T GetValue<T>(string fieldName);
    }
}
