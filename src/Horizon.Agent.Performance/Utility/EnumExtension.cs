/*
 * Converts a string to an enum value: a field whose EnumKey attribute matches the string wins,
 * otherwise the string is parsed as a field name ignoring case, and Enum.Parse throws when neither
 * matches.
 */
using System;

namespace Horizon.Agent.Performance.Utility
{
    public static class EnumExtension
    {
        public static T ToEnumValue<T>(this string key)
        {
            // Casts the boxed result of the Type-based overload to T.
            return (T)key.ToEnumValue(typeof(T));
        }

        public static object ToEnumValue(this string key, Type enumType)
        {
            if (!enumType.IsEnum)
            {
                throw new InvalidOperationException();
            }

            object v = null;

            // Look for a field whose EnumKey attribute matches the input key
            foreach (var field in enumType.GetFields())
            {
                // Special-name fields such as value__, which holds the underlying value, are not
                // members and are skipped.
                if (field.IsSpecialName)
                {
                    continue;
                }

                var enumKeys = field.GetCustomAttributes(typeof(EnumKeyAttribute), false) as EnumKeyAttribute[];
                if (enumKeys != null && enumKeys.Length > 0)
                {
                    // Only the first EnumKey on a field is compared, case-sensitively unless
                    // IgnoreCase is set; the first matching field in reflection order wins.
                    if (string.Compare(key, enumKeys[0].Key, enumKeys[0].IgnoreCase) == 0)
                    {
                        v = Enum.Parse(enumType, field.Name, true);
                        break;
                    }
                }
            }

            // Otherwise parse the input key as a field name
            if (v == null)
            {
                // Enum.Parse also accepts numeric text, e.g. "3" gives the value 3 even if no
                // member has it, and throws ArgumentException for an unknown name.
                v = Enum.Parse(enumType, key, true);
            }
            return v;
        }
    }
}
