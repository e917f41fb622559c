using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Generic;

namespace Core.Cim
{
    /// <summary>
    /// Typed reads of CIM instance properties.
    /// </summary>
    public static class CimPropertiesExtensions
    {
        /// <summary>
        /// A missing property, or one whose value is null, gives default(T): null for a string, 0
        /// for a char.
        /// </summary>
        public static T GetPropertyValueAs<T>(this CimKeyedCollection<CimProperty> properties, string propertyName)
        {
            var value = properties[propertyName]?.Value;
            return value == null ? default(T) : (T)value;
        }
    }
}
