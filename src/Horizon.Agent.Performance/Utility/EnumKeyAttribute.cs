/*
 * Gives an enum field an alternate string key that ToEnumValue matches before trying field names,
 * comparing case-sensitively unless IgnoreCase is set.
 */
using System;

namespace Horizon.Agent.Performance.Utility
{
    [AttributeUsage(AttributeTargets.Field)]
    class EnumKeyAttribute : Attribute
    {
        public EnumKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public bool IgnoreCase { get; set; }
    }
}
