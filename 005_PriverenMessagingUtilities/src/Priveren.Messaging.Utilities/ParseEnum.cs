namespace Priveren.Messaging.Utilities
{
    using System;

    /// <summary>
    /// Turns an arbitrary value into a nullable enum, giving null rather than throwing for input
    /// that cannot be read.
    /// </summary>
    public static class ParseEnum
    {
        /// <summary>
        /// Parses the string value into the Enum of the given type
        /// </summary>
        /// <typeparam name="T">The type of Enum</typeparam>
        /// <param name="Value">The value part of the Enum to parse</param>
        /// <returns>The Enum if successful, null if unsuccessful</returns>
        public static T? Parse<T>(object Value) where T : struct
        {
            // A null value returns before the enum check, so a non-enum T only throws once a value
            // is given.
            if (Value == null)
                return null;

            string stringValue = Value.ToString();

            if (!typeof(T).IsEnum)
                throw new Exception("Type given must be an Enum");

            if (string.IsNullOrEmpty(stringValue))
                return null;

            T result;
            // Matching ignores case. TryParse also accepts numeric text such as "42" and
            // comma-separated names, even when no member has that value.
            if (Enum.TryParse<T>(stringValue, true, out result))
            {
                return (T?)result;
            }
            else
            {
                return null;
            }
        }
    }
}
