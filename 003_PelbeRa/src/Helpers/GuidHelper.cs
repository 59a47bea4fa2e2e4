namespace PelbeRa.Helpers
{
    using System;

    public static class GuidHelper
    {
        /// <summary>
        /// Throws when the text is not a Guid.
        /// </summary>
        public static Guid ParseString(string value)
        {
            return Guid.Parse(value);
        }

        /// <summary>
        /// Null or blank text gives null; any other text must be a Guid.
        /// </summary>
        public static Guid? ParseStringIfExists(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            return Guid.Parse(value);
        }
    }
}
