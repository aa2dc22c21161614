/*
 * Reads DescriptionAttribute text from enum members, for one value or for every member of a type,
 * using the member name when no description exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Horizon.Common.MVVM
{
    public static class EnumDescription
    {
        public static string GetDescription(this Enum value)
        {
            // The name is the fallback whenever the attribute is missing or the lookup throws.
            string result = value.ToString();
            try
            {
                // A combined flags value such as "A, B" has no matching field, so GetField returns
                // null, the exception is swallowed and "A, B" is returned.
                if (value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Length > 0)
                {
                    result = attributes[0].Description;
                }
            }
            catch
            {
            }
            return result;
        }

        public static string[] GetDescriptions(Type enumType)
        {
            var descriptionArray = new List<string>();
            try
            {
                // Enum GetFields also returns the instance value__ field; IsSpecialName filters it
                // out so only members are listed.
                foreach (var fieldInfo in enumType.GetFields())
                {
                    if (!fieldInfo.IsSpecialName)
                    {
                        var description = fieldInfo.Name;
                        if (fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Length > 0)
                        {
                            description = attributes[0].Description;
                        }
                        descriptionArray.Add(description);
                    }
                }
            }
            catch
            {
            }
            return descriptionArray.ToArray();
        }
    }
}
