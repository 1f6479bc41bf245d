/*
 * Edits a flat list of named, typed settings that can be loaded from and saved to an XML file.
 * XmlPropertyEditor keeps two views of the same data. One is a PropertyList holding names, values
 * and metadata, which XmlPropertySerializer reads and writes. The other is a sorted list of
 * XmlPropertyInfo rows rebuilt from it by OnFileChanged. Saving and deleting update both views and
 * rewrite the file when FileName is set. XmlPropertyDataType describes each row's type, supplies
 * display text from resources and converts values, while PropertyListMetaDataCollection keeps
 * metadata per property name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection;
using Dalvatro.SYSADEX.Common.Properties;
using System.Diagnostics;
using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common
{
    public class XmlPropertyEditor
    {
        /// <summary>
        /// Backing name/value store that is serialized; ioProperties mirrors its visible entries as
        /// rows.
        /// </summary>
        private PropertyList ioList;
        private string isFileName;
        /// <summary>
        /// Detached copy of the row chosen by SelectProperty; edits to it reach the store only
        /// through SaveProperty.
        /// </summary>
        private XmlPropertyInfo ioSelected;
        private List<XmlPropertyInfo> ioProperties;
        /// <summary>
        /// Optional comparer type, instantiated on each sort; it needs a parameterless constructor
        /// and must implement IComparer&lt;XmlPropertyInfo&gt;.
        /// </summary>
        private Type ioPropertyComparerType;

        public XmlPropertyEditor()
        {
            ioList = new PropertyList();
            ioProperties = new List<XmlPropertyInfo>();
        }

        public PropertyList List
        {
            get
            {
                // Returns a new PropertyList built from the internal one, so callers don't receive
                // the instance the editor writes to.
                return new PropertyList(ioList);
            }
        }

        public string FileName
        {
            get
            {
                return isFileName;
            }
            set
            {
                isFileName = value;
            }
        }

        public XmlPropertyInfo Selected
        {
            get
            {
                return ioSelected;
            }
            set
            {
                ioSelected = value;
            }
        }

        public Type PropertyComparerType
        {
            get
            {
                return ioPropertyComparerType;
            }
            set
            {
                ioPropertyComparerType = value;
            }
        }

        public XmlPropertyInfo[] Properties
        {
            get
            {
                // Returns a fresh array on each call; changing it does not alter the editor's
                // rows.
                return ioProperties.ToArray();
            }
        }


        public XmlPropertyInfo[] SelectProperties()
        {
            return ioProperties.ToArray();
        }

        public bool Contains(XmlPropertyInfo aoProperty)
        {
            return ioProperties.Contains(aoProperty);
        }


        /// <summary>
        /// The lookup is case-sensitive, and a found row is copied before it is stored in Selected.
        /// </summary>
        public XmlPropertyInfo SelectProperty(string asPropertyName)
        {
            // A name that is not among the loaded properties selects nothing.
            XmlPropertyInfo loInfo = asPropertyName == null ? null : GetPropertyInfo(asPropertyName);
            if (loInfo == null)
                ioSelected = null;
            else
                ioSelected = new XmlPropertyInfo(loInfo);

            return ioSelected;
        }


        public int IndexOf(XmlPropertyInfo aoPropertyInfo)
        {
            return IndexOf(aoPropertyInfo.Name);
        }

        /// <summary>
        /// Matches names case-insensitively, unlike GetPropertyInfo, and returns the position in
        /// the sorted rows, or -1 when no row matches.
        /// </summary>
        public int IndexOf(string asPropertyName)
        {
            for (int i = 0; i < this.Properties.Length; i++)
                if (this.Properties[i].Name.ToLower() == asPropertyName.ToLower())
                    return i;
            return -1;
        }

        /// <summary>
        /// Clears the store first, so nothing from earlier content survives; FileName is set before
        /// loading so later saves go back to the same file.
        /// </summary>
        public void LoadFromFile(string asFileName)
        {
            ioList.Clear();
            isFileName = asFileName;
            XmlPropertySerializer loSerializer = new XmlPropertySerializer(ioList);
            loSerializer.Load(asFileName);
            OnFileChanged();

        }

        /// <summary>
        /// Replaces the contents with the given list's entries but leaves FileName as it was, so
        /// later saves still target any file loaded before.
        /// </summary>
        public void LoadFromList(PropertyList aoList)
        {
            ioList.Clear();
            ioList.AddRange(aoList);
            OnFileChanged();

        }

        /// <summary>
        /// Method for adding a new property into the XMLPropertyList
        /// </summary>
        /// <param name="asName">The name of the property</param>
        /// <param name="atType">The type of the property</param>
        /// <returns>A XmlPropertyInfo that represents the new property added</returns>
        public XmlPropertyInfo AddNewProperty(string asName, Type atType)
        {
            XmlPropertyInfo loProp = new XmlPropertyInfo(asName, XmlPropertyDataType.GetDataType(atType));
            // The new name enters the store with a null value; nothing is written to the file
            // until a save.
            ioList.Add(asName, null);
            ioProperties.Add(loProp);
            Sort();
            return loProp;
        }


        public void SaveProperty()
        {

            SaveProperty(ioSelected);

        }

        /// <summary>
        /// Writes the row's name and value into the store, then swaps the old row, matched by name
        /// through Equals, for a copy. Later edits to aoProperty therefore don't change the stored
        /// row. The file is rewritten when FileName is set.
        /// </summary>
        public void SaveProperty(XmlPropertyInfo aoProperty)
        {
            ioList.Add(aoProperty.Name, aoProperty.Value);
            ioProperties.Remove(aoProperty);
            ioProperties.Add(new XmlPropertyInfo(aoProperty));
            Sort();
            SaveFile();

        }

        public void DeleteProperty()
        {
            DeleteProperty(ioSelected);
        }

        public void DeleteProperty(string asName)
        {
            DeleteProperty(GetPropertyInfo(asName));
        }

        /// <summary>
        /// Only rows currently present are removed; a null or unknown row, which
        /// DeleteProperty(string) passes for a missing name, leaves everything unchanged.
        /// </summary>
        public void DeleteProperty(XmlPropertyInfo aoProperty)
        {
            if (ioProperties.Contains(aoProperty))
            {
                ioProperties.Remove(aoProperty);
                ioList.Remove(aoProperty.Name);
                SaveFile();
            }
        }

        /// <summary>
        /// Replaces the row with a renamed copy and moves its value to the new key in the store.
        /// Unlike saving or deleting, it does not write the file. The early return compares names
        /// case-sensitively, so a change of case alone still renames.
        /// </summary>
        public void RenameProperty(XmlPropertyInfo aoPropInfo, string asNewName)
        {
            if (aoPropInfo.Name.Equals(asNewName)) //does not need to rename
                return;

            ioList.Remove(aoPropInfo.Name);

            // A row never added to the list has index -1, so nothing is removed before the copy is
            // added.
            int liIndex = IndexOf(aoPropInfo.Name);
            if (liIndex >= 0)  //It's not a new added propertyInfo
                ioProperties.RemoveAt(liIndex);

            XmlPropertyInfo loNewPropInfo = new XmlPropertyInfo(aoPropInfo);
            loNewPropInfo.Name = asNewName;
            ioProperties.Add(loNewPropInfo);
            // The value is read through Value, so it has already been converted by the row's data
            // type.
            ioList[loNewPropInfo.Name] = loNewPropInfo.Value;
            Sort();
        }

        protected void SaveFile()
        {
            // Without a FileName, changes stay in memory only.
            if (!string.IsNullOrEmpty(FileName))
            {
                XmlPropertySerializer loSerializer = new XmlPropertySerializer(ioList);
                loSerializer.Save(FileName);
            }
        }


        /// <summary>
        /// Rebuilds all rows from the store. Entries without a recorded type are shown as object.
        /// Entries whose metadata is marked not visible stay in the store, and in the file, but get
        /// no row.
        /// </summary>
        protected virtual void OnFileChanged()
        {
            ioProperties.Clear();
            foreach (DictionaryEntry loPair in ioList)
            {
                Type lType = ioList.GetDataType(loPair.Key.ToString());
                if (lType == null)
                    lType = typeof(object);

                PropertyMetaData loMetaData = null;
                if (ioList.MetaData.Contains(loPair.Key.ToString()))
                    loMetaData = ioList.MetaData[loPair.Key.ToString()];

                if (loMetaData == null || loMetaData.Visible)
                    ioProperties.Add(new XmlPropertyInfo(loPair.Key.ToString(), XmlPropertyDataType.GetDataType(lType), loMetaData, loPair.Value));
                // Writes each key=value pair to debug output, showing null values as empty.
                Debug.WriteLine(loPair.Key.ToString() + "=" + (loPair.Value == null ? "" : loPair.Value.ToString()));
            }
            Sort();
        }

        /// <summary>
        /// The default order uses XmlPropertyInfo.CompareTo, i.e. by name; a configured comparer
        /// type is instantiated anew on every call.
        /// </summary>
        private void Sort()
        {
            if (ioPropertyComparerType == null)
                ioProperties.Sort();
            else
            {
                IComparer<XmlPropertyInfo> loComparer = (IComparer<XmlPropertyInfo>)Activator.CreateInstance(ioPropertyComparerType);
                ioProperties.Sort(loComparer);
            }
        }

        private XmlPropertyInfo GetPropertyInfo(string asName)
        {
            foreach (XmlPropertyInfo loPropertyInfo in ioProperties)
                if (loPropertyInfo.Name == asName)
                    return loPropertyInfo;
            return null;
        }


    }


    /// <summary>
    /// One editable row holding a name, raw value, data type and optional metadata. Equality and
    /// hash use only the name, case-sensitively, so List operations such as Remove and Contains
    /// match rows by name.
    /// </summary>
    public class XmlPropertyInfo : IComparable<XmlPropertyInfo>
    {
        private string isName;
        private object ioValue;
        private XmlPropertyDataType ioDataType;
        private PropertyMetaData ioMetaData;

        public XmlPropertyInfo()
        {
        }

        /// <summary>
        /// Metadata is duplicated into a new PropertyMetaData, while the value object itself is
        /// shared with the source.
        /// </summary>
        public XmlPropertyInfo(XmlPropertyInfo aoProperty)
        {
            isName = aoProperty.Name;
            ioValue = aoProperty.Value;
            ioDataType = aoProperty.DataType;
            if (aoProperty.MetaData != null)
                ioMetaData = new PropertyMetaData(aoProperty.MetaData);
        }

        public XmlPropertyInfo(string asName, XmlPropertyDataType atDataType)
            : this(asName, atDataType, null, null)
        {
        }

        public XmlPropertyInfo(string asName, XmlPropertyDataType atDataType, PropertyMetaData aoMetaData, object aoValue)
        {
            isName = asName;
            ioDataType = atDataType;
            ioValue = aoValue;
            ioMetaData = aoMetaData;
        }

        public override string ToString()
        {
            return string.Format("[XmlPropertyInfo] {0}={1}", Name, Value);
        }

        public string Name
        {
            get
            {
                return isName;
            }
            internal set
            {
                isName = value;
            }
        }
        /// <summary>
        /// Display label: the metadata text when it is non-empty, otherwise the name.
        /// </summary>
        public string Text
        {
            get
            {
                if (ioMetaData != null && !string.IsNullOrEmpty(ioMetaData.Text))
                    return ioMetaData.Text;
                else
                    return isName;
            }
        }
        public XmlPropertyDataType DataType
        {
            get
            {
                return ioDataType;
            }
            set
            {
                ioDataType = value;
            }
        }
        public string Description
        {
            get
            {
                if (ioMetaData != null)
                    return ioMetaData.Description;
                else
                    return "";
            }
        }

        public PropertyMetaData MetaData
        {
            get
            {
                return ioMetaData;
            }
        }

        /// <summary>
        /// The metadata's DisplayValue wins when set; otherwise the converted value's string, or
        /// empty for null.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                if (ioMetaData != null && MetaData.DisplayValue != null)
                    return MetaData.DisplayValue;

                return Value == null ? "" : Value.ToString();
            }
        }

        public object Value
        {
            get
            {
                // Reads convert the stored value to the data type on every access, so DataType
                // must be set first; writes store the value as given.
                return ioDataType.CastToType(ioValue);
            }
            set
            {
                ioValue = value;
            }
        }
        public override bool Equals(object obj)
        {
            if (obj is XmlPropertyInfo) return ((XmlPropertyInfo)obj).Name == Name;
            else return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return SYSADEX.Util.HashCodeUtils.Hash(Name);
        }

        #region IComparable<XmlProperty> Members

        public int CompareTo(XmlPropertyInfo obj)
        {
            // Orders by name with string.CompareTo, which is culture-sensitive.
            return Name.CompareTo(obj.Name);
        }

        #endregion
    }

    /// <summary>
    /// Wraps a Type. Instances are created only through GetDataType, and two instances are equal
    /// when their types are equal.
    /// </summary>
    public class XmlPropertyDataType
    {
        private Type itPropertyType;



        private XmlPropertyDataType(Type atPropertyType)
        {
            itPropertyType = atPropertyType;
        }

        public override bool Equals(object obj)
        {
            if (obj is XmlPropertyDataType) return ((XmlPropertyDataType)obj).PropertyType.Equals(PropertyType);
            else return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return SYSADEX.Util.HashCodeUtils.Hash(PropertyType);
        }

        public override string ToString()
        {
            return TypeText;
        }

        public static XmlPropertyDataType GetDataType(Type atKey)
        {
            return new XmlPropertyDataType(atKey);
        }

        public static string GetTextForType(Type ltType)
        {
            // The resource key is the full type name with dots turned into underscores, e.g.
            // System.Int32 becomes System_Int32; types without text fall back to the System_Object
            // entry.
            string lsText = Messages.ResourceManager.GetString(ltType.FullName.Replace('.', '_'));
            if (string.IsNullOrEmpty(lsText))
                lsText = Messages.ResourceManager.GetString(typeof(object).FullName.Replace('.', '_'));

            return lsText;
        }

        public bool IsList
        {
            get
            {
                return ObjectUtils.Implements(PropertyType, typeof(IList));
            }
        }

        public bool IsDictionary
        {
            get
            {
                return ObjectUtils.Implements(PropertyType, typeof(IDictionary));
            }
        }

        public bool IsArray
        {
            get
            {
                return PropertyType.IsArray;
            }
        }

        public Type PropertyType
        {
            get
            {
                return itPropertyType;
            }
        }

        public string TypeText
        {
            get
            {
                Type lType;
                // Arrays are tested first because they also implement IList. Lists and
                // dictionaries use their category text, which is then formatted with the element
                // type's text as {0]. For example, List<int> takes the IList text and fills in the
                // text for System.Int32.
                if (IsArray)
                    lType = typeof(Array);
                else if (IsList)
                    lType = typeof(IList);
                else if (IsDictionary)
                    lType = typeof(IDictionary);
                else
                    lType = itPropertyType;
                string lsText = GetTextForType(lType);

                //check element type
                Type ltElemType = GetElementType();
                if (ltElemType != null)
                    lsText = string.Format(lsText, GetTextForType(ltElemType));

                return lsText;
            }
        }

        public object CreateInstance()
        {
            return CreateInstance(null);
        }

        public object CreateInstance(object aoParam)
        {
            // For arrays, aoParam is the length via Convert.ToInt32, so the parameterless overload
            // passes null and gets an empty array; other types need a public parameterless
            // constructor.
            if (PropertyType.IsArray)
                return Array.CreateInstance(PropertyType.GetElementType(), Convert.ToInt32(aoParam));
            else
                return Activator.CreateInstance(PropertyType);
        }

        public object CastToType(object aoValue)
        {
            // Converts only when the runtime type differs exactly; e.g. the string '42' with
            // PropertyType int becomes 42, and null passes through unchanged.
            if (aoValue != null && !aoValue.GetType().Equals(itPropertyType))
                return Convert.ChangeType(aoValue, itPropertyType);
            return aoValue;
        }

        public object CastToElementType(object aoValue)
        {
            Type lType = GetElementType();
            // A type that is not an array or a generic list or dictionary has no element type and
            // throws here.
            if (lType == null)
                throw new SYSADEXException("Type does not have elements.");
            if (aoValue != null && !aoValue.GetType().Equals(lType))
                return Convert.ChangeType(aoValue, lType);
            return aoValue;
        }

        /// <summary>
        /// An array yields its element type and a generic list its first type argument. A generic
        /// dictionary yields the second, the value type, so Dictionary&lt;string,int&gt; gives int.
        /// Non-generic lists and dictionaries yield null.
        /// </summary>
        public Type GetElementType()
        {
            if (PropertyType.IsArray) return PropertyType.GetElementType();
            else if (PropertyType.IsGenericType)
            {
                if (ObjectUtils.Implements(PropertyType, typeof(IList)))
                {
                    Type[] ltTypes = PropertyType.GetGenericArguments();
                    return ltTypes[0];
                }

                if (ObjectUtils.Implements(PropertyType, typeof(IDictionary)))
                {
                    Type[] ltTypes = PropertyType.GetGenericArguments();
                    return ltTypes[1];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps metadata per property name for a PropertyList; lookups by name return null for a
    /// missing key instead of throwing.
    /// </summary>
    public class PropertyListMetaDataCollection : ICollection<PropertyMetaData>
    {
        private PropertyList ioOwner;

        private Dictionary<String, PropertyMetaData> ioMetaData = new Dictionary<string, PropertyMetaData>();

        internal PropertyListMetaDataCollection(PropertyList aoOwner)
        {
            ioOwner = aoOwner;
        }

        internal Dictionary<String, PropertyMetaData> MetaData
        {
            get { return ioMetaData; }
            set { ioMetaData = value; }
        }

        internal void AddRange(Dictionary<String, PropertyMetaData> aoMetaData)
        {
            // Each entry is copied and overwrites any existing entry with the same key.
            foreach (KeyValuePair<String, PropertyMetaData> lo in aoMetaData)
                ioMetaData[lo.Key] = new PropertyMetaData(lo.Value);
        }

        internal void AddRange(PropertyListMetaDataCollection aoMetaData)
        {
            AddRange(aoMetaData.MetaData);
        }

        public PropertyMetaData this[string asKey]
        {
            get
            {
                if (ioMetaData.ContainsKey(asKey))
                    return ioMetaData[asKey];
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns the existing entry or adds an empty one, so repeated calls return the same
        /// instance.
        /// </summary>
        public PropertyMetaData Create(string asKey)
        {
            if (!ioMetaData.ContainsKey(asKey))
                ioMetaData.Add(asKey, new PropertyMetaData());
            return ioMetaData[asKey];
        }


        public bool Contains(string asKey)
        {
            return ioMetaData.ContainsKey(asKey);
        }

        public object GetMetaData(string asKey, string asName)
        {
            // A missing key falls back to PropertyMetaData's default for that metadata name.
            if (ioMetaData.ContainsKey(asKey))
                return ioMetaData[asKey].GetValue(asName);
            else
                return PropertyMetaData.GetDefaultValue(asName);
        }

        public void Remove(string asKey)
        {
            ioMetaData.Remove(asKey);
        }

        #region ICollection<PropertyMetaData> Members

        void ICollection<PropertyMetaData>.Add(PropertyMetaData item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void ICollection<PropertyMetaData>.Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Contains(PropertyMetaData item)
        {
            return ioMetaData.ContainsValue(item);
        }

        public void CopyTo(PropertyMetaData[] array, int arrayIndex)
        {
            ioMetaData.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return ioMetaData.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        bool ICollection<PropertyMetaData>.Remove(PropertyMetaData item)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IEnumerable<PropertyMetaData> Members

        /// <summary>
        /// Enumerates the metadata values only; the property names that key them are not exposed.
        /// </summary>
        public IEnumerator<PropertyMetaData> GetEnumerator()
        {
            return ioMetaData.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ioMetaData.Values.GetEnumerator();
        }

        #endregion
    }
}
