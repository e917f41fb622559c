/*
 * Reads custom attributes placed on individual InternalErrorCode members. It reflects on the enum
 * field that has the same name as the value, and both public methods build on that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interfaces.Core;

namespace Tools
{
    public static class EnumExtensions
    {
        public static T GetAttribute<T>(this InternalErrorCode value)
        {
            // SingleOrDefault returns default(T) when no attribute of that type is present and
            // throws when more than one is.
            return value.GetAttributes<T>().SingleOrDefault();
        }

        public static bool HasAttribute<T>(this InternalErrorCode value)
        { 
            return value.GetAttributes<T>().Any(); 
        }

        static IEnumerable<T> GetAttributes<T>(this InternalErrorCode value)
        {
            var type = value.GetType();
            // GetName returns null for a value that is not a named member, and GetField then
            // throws on the null name.
            var name = Enum.GetName(type, value);
            return type.GetField(name)
                       .GetCustomAttributes(false)
                       .OfType<T>();
        }
    }
}
