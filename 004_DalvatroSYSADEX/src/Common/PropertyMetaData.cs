/*
 * Holds per-property settings (visibility, read-only, encryption, style, display text, separator,
 * description) plus optional child entries, and persists them as XML attributes. Each setting is a
 * nullable field, and null means unset: the public properties then fall back to a default, and
 * WriteMetaData skips the field. WriteMetaData names each attribute after its field. ReadMetaData
 * looks up attributes by the same field names, uses the matching property to learn the type, and
 * stores the converted value into the entry that the destination list's MetaData.Create returns
 * for the element.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

/* After refactor, PropertyMetaData is a container of additional property data as sorted in a PropertyList, mostly for UI. */
namespace Dalvatro.SYSADEX.Common
{
    [Serializable]
    public class PropertyMetaData
    {
        /// <summary>
        /// Defaults are keyed by lowercase name and match the getter fallbacks below, but
        /// Separator's ";" is not listed, so GetDefaultValue returns null for it.
        /// </summary>
        private static Dictionary<string, object> soDefaultValues;

        private bool? readOnly;
        private bool? encrypted;
        private bool? visible;
        private XmlStyle? style;

        private string displayValue;
        private string text;
        private string separator;
        private string description;

        /// <summary>
        /// Stays null until first used through ChildMetaData.
        /// </summary>
        private Dictionary<string, PropertyMetaData> ioChildMetaData;
        /// <summary>
        /// Maps each public property by lowercase name and serves as the lookup table for GetValue.
        /// </summary>
        private Dictionary<string, PropertyInfo> ioPropList = new Dictionary<string, PropertyInfo>();

        public PropertyMetaData()
        {
            // GetType() returns the runtime type, so a derived class's properties are included
            // too; two names that differ only in case would make Add throw.
            foreach (PropertyInfo oProp in GetType().GetProperties())
                ioPropList.Add(oProp.Name.ToLower(), oProp);
        }

        static PropertyMetaData()
        {
            soDefaultValues = new Dictionary<string, object>();
            soDefaultValues.Add("readonly", false);
            soDefaultValues.Add("encrypted", false);
            soDefaultValues.Add("visible", true);
            soDefaultValues.Add("style", XmlStyle.Normal);
        }

        public PropertyMetaData(PropertyMetaData aoMetaData)
        {
            // Copies every private instance field, including both dictionaries; these are
            // references, so the copy shares them with the source, and a child added to one is
            // seen by the other.
            FieldInfo[] oFields = typeof(PropertyMetaData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (FieldInfo oField in oFields)
                oField.SetValue(this, oField.GetValue(aoMetaData));
        }

        public static void ReadMetaData(XmlTextReader aoReader, PropertyList aoDestList, string asElement)
        {
            FieldInfo[] oFields = typeof(PropertyMetaData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (FieldInfo oField in oFields)
            {
                // Attributes are looked up by the field name, as WriteMetaData writes them, e.g. "readOnly".
                Object value = aoReader.GetAttribute(oField.Name);

                // An absent or empty attribute leaves the field untouched and makes no call to
                // MetaData.Create.
                if ((value != null) && (value.ToString().Length > 0))
                {
                    // Maps the field name to its property to learn the target type, e.g. readOnly
                    // becomes ReadOnly of type bool.
                    string sPropertyName = Char.ToUpper(oField.Name[0]).ToString() + oField.Name.Substring(1);
                    PropertyInfo oPropertyInfo = typeof(PropertyMetaData).GetProperty(sPropertyName);

                    // Style is written by enum name, so it is parsed back with Enum.Parse, e.g.
                    // "Normal" becomes XmlStyle.Normal.
                    if (oPropertyInfo.PropertyType.IsEnum)
                    {
                        oField.SetValue(aoDestList.MetaData.Create(asElement), Enum.Parse(oPropertyInfo.PropertyType, value.ToString()));
                    }
                    else
                    {
                        // Convert.ChangeType parses the text that bool.ToString wrote, e.g. "True"
                        // becomes true, and the result is boxed, so the nullable field accepts it.
                        oField.SetValue(aoDestList.MetaData.Create(asElement), Convert.ChangeType(value, oPropertyInfo.PropertyType));
                    }
                }
            }
        }

        public static void WriteMetaData(XmlTextWriter aoWriter, PropertyList aoSourceList, string asPropertyName)
        {
            if (aoSourceList.MetaData.Contains((asPropertyName)))
                WriteMetaData(aoWriter, aoSourceList.MetaData[asPropertyName]);
        }

        public static void WriteMetaData(XmlTextWriter aoWriter, PropertyMetaData aoMetaData)
        {
            FieldInfo[] oFields = typeof(PropertyMetaData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (FieldInfo oField in oFields)
            {
                // Unset nullable fields read as null and are skipped, so only assigned values are
                // written, even ones equal to a default.
                Object value = oField.GetValue(aoMetaData);

                //do not persist ioPropList nor ioChildMetaData (each dictionary entry writes its own)
                if (value != null && oField.Name != "ioPropList" && oField.Name != "ioChildMetaData")
                {
                    // The attribute name is the field name, not the property name, because that is
                    // the name ReadMetaData looks for.
                    aoWriter.WriteStartAttribute("", oField.Name, null);
                    aoWriter.WriteString(value.ToString());
                    aoWriter.WriteEndAttribute();
                }
            }
        }

        public static object GetDefaultValue(string asName)
        {
            // Lowercasing makes the lookup case-insensitive: "ReadOnly" finds "readonly", and an
            // unknown name such as "Text" yields null.
            asName = asName.ToLower();
            if (soDefaultValues.ContainsKey(asName))
                return soDefaultValues[asName];
            else
                return null;
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public bool Visible
        {
            // The getters substitute the default for null, so reading a property does not show
            // whether a value was ever set.
            get { return visible ?? true; }
            set { visible=value; }
        }

        public bool ReadOnly
        {
            get { return readOnly ?? false; }
            set { readOnly=value; }
        }

        public string DisplayValue
        {
            get { return displayValue; }
            set { displayValue = value; }
        }

        public bool Encrypted
        {
            get { return encrypted ?? false; }
            set { encrypted=value; }
        }

        public XmlStyle Style
        {
            get { return style ?? XmlStyle.Normal; }
            set { style = value; }
        }

        public string Separator
        {
            get { return separator ?? ";"; }
            set { separator = value; }
        }

        /// <summary>
        /// Every access except CopyChildMetaDataTo goes through here, so the dictionary exists once
        /// any child has been added or looked up.
        /// </summary>
        private Dictionary<string, PropertyMetaData> ChildMetaData
        {
            get
            {
                if (ioChildMetaData == null)
                    ioChildMetaData = new Dictionary<string, PropertyMetaData>();

                return ioChildMetaData;
            }
        }

        public object GetValue(string asName)
        {
            // Throws KeyNotFoundException for a name with no public property; the private
            // ChildMetaData is not in the table.
            return ioPropList[asName.ToLower()].GetValue(this, null);
        }

        public void AddChild(string asChildKey, PropertyMetaData aoMetaData)
        {
            // Dictionary.Add throws ArgumentException when the key is already present.
            ChildMetaData.Add(asChildKey, aoMetaData);
        }

        public PropertyMetaData GetChildMetaData(string asChildKey)
        {
            if (ChildMetaData.ContainsKey(asChildKey))
                return ChildMetaData[asChildKey];
            else
                return null;
        }

        public void CopyChildMetaDataTo(PropertyList aoList)
        {
            // Reads the field directly, so if no child was ever added or looked up, the argument
            // passed is null.
            aoList.MetaData.AddRange(ioChildMetaData);
        }
    }
}
