namespace GallaTix.UI
{
    /// <summary>
    /// Provides input validating checks for input from end user
    /// </summary>
    internal class ParameterConv
    {
        /// <summary>
        /// This method checks that input from end user is good and casts to int value
        /// </summary>
        /// <param name="s">value from end user</param>
        /// <returns>
        /// integer if the values is good otherwise 0
        /// </returns>
        public static int GetInt(string s)
        {
            return GetInt(s, 0);
        }

        /// <summary>
        /// This method checks that input from end user is good and casts to int value
        /// </summary>
        /// <param name="s">value from end user</param>
        /// <param name="defaultValue">value returned when the input is not good</param>
        /// <returns>
        /// integer if the values is good otherwise the default value
        /// </returns>
        public static int GetInt(string s, int defaultValue)
        {
            // Null, empty and non-numeric values, including values out of int range, all fall back
            // to the default.
            if (string.IsNullOrEmpty(s))
                return defaultValue;

            try
            {
                return int.Parse(s);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static bool GetBool(string s)
        {
            return GetBool(s, false);
        }
        public static bool GetBool(string s, bool defaultValue)
        {
            if (string.IsNullOrEmpty(s))
                return defaultValue;

            bool result;
            // bool.TryParse already ignores case; the lowercase conversion does not change the
            // result.
            return bool.TryParse(s.ToLower(), out result) ? result : defaultValue;
        }
    }
}
