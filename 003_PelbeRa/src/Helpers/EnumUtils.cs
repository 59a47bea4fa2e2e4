namespace PelbeRa.Helpers
{
    using System;
    using System.Reflection;
    using System.Runtime.Serialization;

    /// <summary>
    /// Enum values to and from their wire names: the EnumMember value when the member has one,
    /// otherwise the member name.
    /// </summary>
    public static class EnumUtils
    {
        /// <summary>
        /// Matches wire names and member names, ignoring case; a null or unknown value throws.
        /// </summary>
        public static object ParseStringValue(string value, Type enumType)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value), $"No {enumType.Name} value given");
            }

            foreach (var field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (string.Equals(WireName(field), value, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, value, StringComparison.OrdinalIgnoreCase))
                {
                    return field.GetValue(null);
                }
            }

            throw new ArgumentException($"Unknown {enumType.Name} value: {value}");
        }

        public static string ToString(object enumValue, Type enumType)
        {
            var name = Enum.GetName(enumType, enumValue);
            if (name == null)
            {
                throw new ArgumentException($"Unknown {enumType.Name} value: {enumValue}");
            }

            return WireName(enumType.GetField(name));
        }

        private static string WireName(FieldInfo field)
        {
            var member = field.GetCustomAttribute<EnumMemberAttribute>();
            return member?.Value ?? field.Name;
        }
    }
}
