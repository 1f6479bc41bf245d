/*
 * Marker attribute for properties; it carries no data, only its presence matters.
 */
using System;

namespace Dalvatro.SYSADEX.Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NonSerializedPropertyAttribute : Attribute
    {
        public NonSerializedPropertyAttribute()
        {
        }
    }
}
