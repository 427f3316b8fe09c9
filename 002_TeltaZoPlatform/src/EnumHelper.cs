using System;
using ActiproSoftware.Windows.Extensions;

namespace TeltaZo.Platform
{
    /// <summary>
    /// Returns the values of enumerations.
    /// </summary>
    public static class EnumHelper
    {
        // Methods
        /// <summary>
        /// Returns an array of the enumeration values.
        /// </summary>
        /// <param name="tp">The enumeration type.</param>
        /// <returns>An array of the enumeration values.</returns>
        public static Array GetEnum(Type tp)
        {
            // Values come sorted by underlying value. Throws ArgumentException if tp is not an
            // enum type.
            return Enum.GetValues(tp);
        }
    }
}
