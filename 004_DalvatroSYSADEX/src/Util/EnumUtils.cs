/*
 * Helpers for enum values: matching a value's name against strings, reading a member's
 * DescriptionAttribute and mapping a description back to a member, and converting chars or
 * integers to enum values. The matching overloads all work on the text of ToString, GetDescription
 * relies on GetAttribute, and FromChar and FromInt unwrap a Nullable enum type the same way IsEnum
 * recognises one.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Dalvatro.SYSADEX.Common.Properties;

namespace Dalvatro.SYSADEX.Util
{
    public static class EnumUtils
    {
        /// <summary>
        /// Compares the value's ToString text, so In(e, 5) tests whether "5" occurs somewhere in
        /// the enum's name.
        /// </summary>
        public static bool In(Enum aeType, Object aoValue)
        {
            return In(aeType, aoValue.ToString());
        }

        /// <summary>
        /// Returns true as soon as any element's text occurs anywhere inside the enum's name, and
        /// an empty array gives false. Matching is by substring, so a member named Blue matches
        /// "lu".
        /// </summary>
        public static bool In(Enum aeType, Object[] aoValues)
        {
            for (int i = aoValues.GetLowerBound(0); i <= aoValues.GetUpperBound(0); i++)
                if (aeType.ToString().IndexOf(aoValues[i].ToString()) >= 0)
                    return true;
            return false;
        }

        public static bool In(Enum aeType, String asValue)
        {
            Trace.Assert(aeType != null, String.Format(Messages.errNotNullParameter, "aeType"));
            Trace.Assert(asValue != null, String.Format(Messages.errNotNullParameter, "asValue"));
            // IndexOf(string) is a case-sensitive, culture-sensitive substring search, not a
            // whole-name comparison.
            return aeType.ToString().IndexOf(asValue) >= 0;
        }

        public static bool In(Enum aeType, String[] asValues)
        {
            for (int i = asValues.GetLowerBound(0); i <= asValues.GetUpperBound(0); i++)
                if (aeType.ToString().IndexOf(asValues[i]) >= 0)
                    return true;
            return false;
        }

        public static String GetDescription(Enum value)
        {
            DescriptionAttribute attribute = GetAttribute<DescriptionAttribute>(value);
            // A member without a DescriptionAttribute falls back to its declared name.
            return attribute == null ? value.ToString() : attribute.Description;

        }

        /// <summary>
        /// Scans the public fields of T for a DescriptionAttribute with exactly this text. No match
        /// gives default(T), the zero value, and two members sharing the description make
        /// SingleOrDefault throw InvalidOperationException.
        /// </summary>
        public static T FromDescription<T>(string description)
        {
            var type = typeof(T);
            
            if (!type.IsEnum)
                throw new ArgumentException();

            var fields = type.GetFields();
            
            var field = fields.SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false), (f, a) => new { Field = f, Att = a }).SingleOrDefault(a => ((DescriptionAttribute)a.Att).Description == description);
            
            // GetRawConstantValue gives the boxed underlying integer, which unboxes as T because
            // an enum can be unboxed from its underlying type.
            return field != null ? (T)field.Field.GetRawConstantValue() : default(T);
        }

        public static T GetAttribute<T>(Enum enumVal) where T : Attribute
        {
            Type type = enumVal.GetType();
            // The member is looked up by the value's name, so the value must name one declared
            // member.
            System.Reflection.MemberInfo[] memInfo = type.GetMember(enumVal.ToString());
            object[] attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
            // Only the first attribute of type T is returned, and none gives null.
            return (attributes.Length > 0) ? (T)(attributes[0]) : default(T);
        }

        public static bool IsEnum(Type atType)
        {
            if (atType.IsEnum)
                return true;
            // Example: for int? this unwraps to int and returns false; for a nullable enum it
            // unwraps to the enum and returns true.
            Type underlyingType = Nullable.GetUnderlyingType(atType);
            return (underlyingType != null) && underlyingType.IsEnum;
        }

        public static object FromChar(Type atEnumType, char asValue)
        {
            Type type = Nullable.GetUnderlyingType(atEnumType) ?? atEnumType;
            string enumName = Enum.GetName(type, asValue);
            return Enum.Parse(type, enumName);
        }

        public static object FromInt(Type atEnumType, Object aoValue)
        {
            return Enum.ToObject(Nullable.GetUnderlyingType(atEnumType) ?? atEnumType, aoValue);
        }
    }
}
