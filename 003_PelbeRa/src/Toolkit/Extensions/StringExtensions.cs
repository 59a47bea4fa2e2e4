namespace PelbeRa.Toolkit.Extensions
{
    using System;
    using Newtonsoft.Json.Linq;

    public static class StringExtensions
    {
        /// <summary>
        /// True when the text is one complete JSON value; null or blank text is not.
        /// </summary>
        public static bool IsValidJSON(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                JToken.Parse(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
