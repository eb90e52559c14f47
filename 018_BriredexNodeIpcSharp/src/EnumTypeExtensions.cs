/*
 * Returns the Description attribute text of a NodeIpcEventName member, found by reflecting on the
 * enum field of that name, or the member name when no attribute is set.
 */
using System;
using System.ComponentModel;

namespace Briredex.NodeIpcSharp
{
    public static class EnumTypeExtensions
    {
        public static string GetValue(this NodeIpcEventName eventName)
        {
            var fi = eventName.GetType().GetField(eventName.ToString());
            var attr = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            // Return enum item name if no description attribute
            if (attr == null) return eventName.ToString();

            return attr.Description;
        }
    }
}
