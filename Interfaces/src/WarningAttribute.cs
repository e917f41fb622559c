/*
 * Marks an enum member as a warning, with or without a resource key.
 */
using System;

namespace Interfaces
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public class WarningAttribute : Attribute
    {
        public WarningAttribute()
        {
        }

        public WarningAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        /// <summary>
        /// True only when a non-empty key was given; the parameterless constructor leaves
        /// ResourceKey null, so it is false then.
        /// </summary>
        public bool HasUserMessage => !string.IsNullOrEmpty(ResourceKey);
    }
}
