using System;

namespace GallaTix.Common
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses a member name, ignoring case; throws ArgumentException on an unknown name.
        /// </summary>
        public static T Parse<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Converts a number; throws ArgumentException when T defines no member with that value.
        /// </summary>
        public static T Parse<T>(int value)
        {
            if (!Enum.IsDefined(typeof(T), value))
                throw new ArgumentException(string.Format("{0} is not a value of {1}.", value, typeof(T).Name));
            return (T)Enum.ToObject(typeof(T), value);
        }
    }
}
