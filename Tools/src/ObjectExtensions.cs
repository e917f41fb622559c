/*
 * Null checks and argument guards written as extension methods. They also work on null receivers,
 * because an extension call does not dereference the instance.
 */
using System;

namespace Tools
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object source)
        {
            return source == null;
        }

        public static bool IsNotNull(this object source)
        {
            return !source.IsNull();
        }

        public static void ThrowOnNull(this object source, string argName = null)
        {
            if (source.IsNull())
            {
                // Without a name, the exception carries no parameter name.
                throw argName.IsNull() ?
                    new ArgumentNullException() : new ArgumentNullException(argName);
            }
        }

        public static void ThrowOnNullOrEmpty(this string source, string argName = null)
        {
            // Null and empty are treated alike, and both raise ArgumentException rather than
            // ArgumentNullException, so a handler for ArgumentNullException alone will not catch
            // them.
            if (string.IsNullOrEmpty(source))
            {
                throw argName.IsNull() ?
                   new ArgumentException("Provided string can't be null or empty.") :
                   new ArgumentException("Provided string for " + argName + " can't be null or empty");
            }
        }
    }
}
