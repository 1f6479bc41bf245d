namespace Dalvatro.SYSADEX.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Dalvatro.SYSADEX.Util;

    [Serializable]
    public class PropertyList : IDictionary, ISerializable
    {
        public const string EMPTY_LIST = "<empty>";
        public const string DEFAULT_SEPARATOR = ";";
        public const string NULL_VALUE = "null";
        // We are treating Property as dictionary -- hence Hashtable

        /// <summary>
        /// Items that are stored in the list. This is the underlining implementation of the list.
        /// </summary>
        private Hashtable ioItems = null;


        // used when retrieving type safe value
        private Hashtable ioPropTypes = null;

        public event EventHandler<PropertyListChangedEventArgs> Changed;

        public PropertyList()
            : this((string[])null)
        {
        }

        public PropertyList(PropertyList aoSource)
            : this((string[])null)
        {
            // The chained constructor has already created every inner collection, which CopyTo
            // needs because it clears and refills this instance. A null source throws here.
            aoSource.CopyTo(this);
        }

        private int iiUpdateCount = 0;

        public PropertyList(string[] asKeyValues)
        {
            // initialize
            ioItems = new Hashtable();
            ioPropTypes = new Hashtable();

            ioDefaults = new PropertyListDefaults(this);
            ioMetaData = new PropertyListMetaDataCollection(this);

            ioNonSerialized = new List<string>();

            if (asKeyValues != null)
                AddRange(asKeyValues);
        }


        /// <summary>
        /// Property-type caches are not serialized and are rebuilt on demand; the defaults and
        /// metadata wrappers are recreated first so they point at this instance before their stored
        /// contents are restored.
        /// </summary>
        protected PropertyList(SerializationInfo info, StreamingContext context)
        {
            ioPropTypes = new Hashtable();
            ioItems = (Hashtable)info.GetValue("Items", typeof(Hashtable));
            ioNonSerialized = (List<string>)info.GetValue("NonSerialized", typeof(List<string>));

            ioDefaults = new PropertyListDefaults(this);
            ioDefaults.Values = (Hashtable)info.GetValue("Defaults", typeof(Hashtable));

            ioMetaData = new PropertyListMetaDataCollection(this);
            ioMetaData.MetaData = (Dictionary<string, PropertyMetaData>)info.GetValue("MetaData", typeof(Dictionary<string, PropertyMetaData>));
        }

        //indexed property to allow to access values by name
        public object this[string asKey]
        {
            get { return GetValue(asKey); }
            // Writing through the indexer stores directly and raises no Changed event; use Add
            // when listeners must hear about the change.
            set { Dictionary[asKey] = value; }
        }

        #region Defaults

        /// <summary>
        /// Holds list of keys and default values. If this is a PropertyList retrieved from a database or an Xml file, then Defaults
        /// are available for all attributes that are not prssent in the file. If additional attributes are read from file or inserted into the database, then
        /// this information should be stored in the PropertyList values and it may also update Defaults.
        /// 
        /// Therefore, Defaults are attribute names and their default values. 
        /// 
        /// Combination of Defaults + Regular Values give us a complete list of Table Columns. And this 
        /// complete list of columns will be built into the Data Contract as a new Class.
        /// 
        /// Regular Values are a placeholder for actual values retrieved from database.
        /// </summary>
        public PropertyListDefaults Defaults
        {
            get { return ioDefaults; }
        }

        private PropertyListDefaults ioDefaults;


        /// <summary>
        /// Returns true if element has been modified.
        /// </summary>
        public bool IsModified(string asKey)
        {
            // Compares the resolved value, which already falls back to the default, with the
            // default itself. A null current value is never counted as modified, even when the
            // default is not null.
            object loCurrentValue = this[asKey];
            object loDefaultValue = Defaults[asKey];
            if ((loCurrentValue == null && loDefaultValue != null) ||
                (loCurrentValue == null && loDefaultValue == null))
                return false;
            else if (loCurrentValue != null && loDefaultValue == null)
                return true;
            // not equal is IsModified
            return (!loCurrentValue.Equals(loDefaultValue));
        }



        #endregion

        #region Meta Data

        /// <summary>
        /// Holds meta-data about property fields, if any. This includes display names, grouping, description, etc.
        /// </summary>
        public PropertyListMetaDataCollection MetaData
        {
            get { return ioMetaData; }
        }

        PropertyListMetaDataCollection ioMetaData = null;
        #endregion

        #region Properties

        /// <summary>
        /// Returns an enumerable type list of keys
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                List<string> loListKeys = new List<string>();
                foreach (DictionaryEntry de in ioItems)
                    loListKeys.Add(de.Key.ToString());

                return loListKeys;
            }
        }

        /// <summary>
        /// Returns an enumerable type list of values
        /// </summary>
        public ICollection<object> Values
        {
            get
            {
                List<object> loListValues = new List<object>();
                foreach (DictionaryEntry de in this.Dictionary)
                    loListValues.Add(GetValue(de.Key.ToString()));

                return loListValues;
            }
        }

        /// <summary>
        /// Use AsXXX property to get strongly typed values for the respective properties.  
        /// eg:  wndPosition = [PropertyList].AsInt["x"] is same as: 
        ///         wndPosition = Convert.ToInt([PropertyList]["x"])
        /// AsXXX property make the code more easy to read and understand.
        /// 
        /// All AsXXX propertires do not affect collection values, for eg: if
        ///    wndPosition = [PropertyList].AsInt["x"] is 
        ///    
        /// AsString will automatically use the override to String property
        /// </summary>
        public AsBoolProperty AsBool
        {
            get { return (AsBoolProperty)GetAsProperty(typeof(AsBoolProperty)); }
        }
        public AsStringProperty AsString
        {
            get { return (AsStringProperty)GetAsProperty(typeof(AsStringProperty)); }
        }
        public AsIntProperty AsInt
        {
            get { return (AsIntProperty)GetAsProperty(typeof(AsIntProperty)); }
        }
        public AsLongProperty AsLong
        {
            get { return (AsLongProperty)GetAsProperty(typeof(AsLongProperty)); }
        }
        public AsFloatProperty AsFloat
        {
            get { return (AsFloatProperty)GetAsProperty(typeof(AsFloatProperty)); }
        }
        public AsDoubleProperty AsDouble
        {
            get { return (AsDoubleProperty)GetAsProperty(typeof(AsDoubleProperty)); }
        }
        public AsDecimalProperty AsDecimal
        {
            get { return (AsDecimalProperty)GetAsProperty(typeof(AsDecimalProperty)); }
        }
        public AsDateTimeProperty AsDateTime
        {
            get { return (AsDateTimeProperty)GetAsProperty(typeof(AsDateTimeProperty)); }
        }
        public AsPropertyListProperty AsPropertyList
        {
            get { return (AsPropertyListProperty)GetAsProperty(typeof(AsPropertyListProperty)); }
        }

        public static PropertyList FromJson(string asObject)
        {
            PropertyList properties = new PropertyList();

            if (!string.IsNullOrEmpty(asObject))
            {
                // Nested JSON objects and arrays come back as Json.NET token objects, not as
                // PropertyList or primitive values.
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(asObject);
                properties.AddRange<string, object>(dic);
            }

            return properties;
        }


        /// <summary>
        /// Returns type of the data stored with given key.
        /// </summary>
        public Type GetDataType(string asKey)
        {
            object loObject = GetValue(asKey);
            if (loObject != null)
                return loObject.GetType();
            else
                return null;
        }

        /// <summary>
        /// Checks to see if value for the given key is a number
        /// </summary>
        public bool IsNumber(string asKey)
        {
            if (!IsEmpty(asKey))
                return ObjectUtils.IsNumber(this[asKey]);
            else
                return false;
        }


        /// <summary>
        /// Checks to see if value for the given key is a char or string
        /// </summary>
        public bool IsText(string asKey)
        {
            if (!IsEmpty(asKey))
                return ObjectUtils.IsText(this[asKey]);
            else
                return false;
        }


        /// <summary>
        /// Checks to see if value for the given key is a int or long
        /// </summary>
        public bool IsOrdinal(string asKey)
        {
            if (!IsEmpty(asKey))
                return ObjectUtils.IsOrdinal(this[asKey]);
            else
                return false;
        }

        /// <summary>
        /// Checks to see if value for the given key is a int, long, float or double
        /// </summary>
        public bool IsReal(string asKey)
        {
            if (!IsEmpty(asKey))
                return ObjectUtils.IsReal(this[asKey]);
            else
                return false;
        }



        /// <summary>
        /// Checks to see if value for the given key is a boolean
        /// </summary>
        public bool IsBoolean(string asKey)
        {
            if (!IsEmpty(asKey))
                return ObjectUtils.IsBoolean(this[asKey]);
            else
                return false;
        }

        /// <summary>
        /// Returns a new/existing instance of PropertyList that has been declared as a section.
        /// Section can be declared in the config file as under:
        /// 
        /// <section name="ABCSection" type="System.Configuration.NameValueSectionHandler" />
        /// 
        /// Then you can have in your config file
        /// 
        /// <ABCSection>
        ///		<add key="A" value="1"/>
        /// </ABCSection>
        /// 
        /// and value of property "A" for Section "ABCSection" of some class "XYZ" can be read as 
        /// 
        /// int liA = XYZ.GetSection("ABCSection").AsInt["A"];
        /// 
        /// You can use following method to create config handler for your property list:
        /// 
        /// public myClass
        /// {
        ///     public object Create(object parent, object context, System.Xml.XmlNode section)
        ///     {
        ///         PropertyList properties = new PropertyList();
        ///         properties.loadXmlObject(section);
        ///         return properties;
        ///     }
        /// }
        /// 
        /// </summary>
        public static PropertyList GetSection(string asName)
        {
            // Returns null when the section is not declared; the section's handler must produce a
            // PropertyList, or the cast throws.
            return (PropertyList)System.Configuration.ConfigurationManager.GetSection(asName);
        }

        public string[] GetSortedKeys()
        {
            return GetSortedKeys(null);
        }

        public string[] GetSortedKeys(Comparer aoComparer)
        {
            // Sized from Count and filled from Keys; a null comparer sorts with the default
            // comparer, which is culture-sensitive for strings.
            string[] laKeys = new string[Count];
            Keys.CopyTo(laKeys, 0);
            Array.Sort(laKeys, aoComparer);
            return laKeys;
        }

        public void BeginUpdate()
        {
            iiUpdateCount++;
        }

        public void EndUpdate()
        {
            // Extra EndUpdate calls are ignored, so the counter never goes below zero; only the
            // call that brings it back to zero raises the EndUpdate change.
            if (iiUpdateCount > 0)
            {
                iiUpdateCount--;
                if (iiUpdateCount == 0)
                    OnChanged(PropertyListChangeReason.EndUpdate, "");
            }
        }

        #endregion


        #region Serializable updates

        public List<string> NonSerialized
        {
            get { return ioNonSerialized; }
        }
        List<string> ioNonSerialized = null;
        #endregion


        #region List Operations

        /// <summary>
        /// Returns true if value for the given key evaluates to null
        /// </summary>
        public bool IsNull(string asKey)
        {
            return GetValue(asKey) == null;
        }

        /// <summary>
        /// Returns true if the given key does not exist or its value is an empty string
        /// </summary>
        public bool IsEmpty(string asKey)
        {
            return StringUtils.IsEmpty(GetValue(asKey));
        }


        /// <summary>
        /// Adds all items in the given collection to this one
        /// </summary>
        public void AddRange(PropertyList aoList)
        {
            // add regular collection
            AddRange((IDictionary)aoList, false);

            // add defaults
            foreach (DictionaryEntry loEntry in aoList.Defaults.Values)
                if (!Defaults.Values.ContainsKey(loEntry.Key))
                    Defaults.Values.Add(loEntry.Key, loEntry.Value);
            // Duplicate names are appended as they come, because the list is never checked for
            // existing entries.
            NonSerialized.AddRange(aoList.NonSerialized);

            // Meta Data includes MetaData + Grouping + Ordering
            ioMetaData.AddRange(aoList.MetaData);
        }
        /// <summary>
        /// Copies the entire list into specified property list
        /// </summary>
        public void CopyTo(PropertyList aoList)
        {
            // Clearing first means the target ends up with exactly this list's items, defaults and
            // non-serialized keys. AddRange then merges metadata into whatever the target already
            // holds.
            aoList.Clear();
            aoList.AddRange(this);
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// If the key already exists, its value is updated.
        /// </summary>
        public void AddRange(IDictionary aoList)
        {
            AddRange(aoList, false, null);
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// </summary>
        public void AddRange(IDictionary aoList, bool abUpdateOnly)
        {
            AddRange(aoList, abUpdateOnly, null);
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// </summary>
        public void AddRange(IDictionary aoList, CanAddValue aoCanAdd)
        {
            AddRange(aoList, false, aoCanAdd);
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// </summary>
        public void AddRange(IDictionary aoList, bool abUpdateOnly, CanAddValue aoCanAdd)
        {
            // Every AddRange brackets its loop in BeginUpdate/EndUpdate inside try/finally, so an
            // exception thrown by a predicate or a conversion still restores the counter and later
            // changes keep notifying.
            BeginUpdate();
            try
            {
                // enumerate over the list that you are adding
                foreach (DictionaryEntry entry in aoList)
                {
                    // if update only, then if this list contains such an entry, just update it.
                    // else do not add it
                    if (abUpdateOnly)
                    {
                        // In update-only mode, keys that do not exist yet are skipped, and
                        // existing ones are written through the indexer, which raises no per-item
                        // event.
                        if (Contains(entry.Key.ToString()))
                            if (aoCanAdd == null || aoCanAdd(entry.Key.ToString(), entry.Value))
                                this[entry.Key.ToString()] = entry.Value;
                    }
                    else
                        if (aoCanAdd == null || aoCanAdd(entry.Key.ToString(), entry.Value))
                        Add(entry.Key.ToString(), entry.Value);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// </summary>
        public void AddRange<K, V>(IDictionary<K, V> aoList)
        {
            AddRange<K, V>(aoList, false, null);
        }


        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// </summary>
        public void AddRange<K, V>(IDictionary<K, V> aoList, bool abUpdateOnly, CanAddValue aoCanAdd)
        {
            BeginUpdate();
            try
            {
                // enumerate over the list that you are adding
                foreach (KeyValuePair<K, V> entry in aoList)
                {
                    // if update only, then if this list contains such an entry, just update it.
                    // else do not add it
                    if (abUpdateOnly)
                    {
                        // Keys are compared by ToString(), so keys of different types that format
                        // the same text map to one entry.
                        if (Contains(entry.Key.ToString()))
                            if (aoCanAdd == null || aoCanAdd(entry.Key.ToString(), entry.Value))
                                this[entry.Key.ToString()] = entry.Value;
                    }
                    else
                        if (aoCanAdd == null || aoCanAdd(entry.Key.ToString(), entry.Value))
                        Add(entry.Key.ToString(), entry.Value);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Adds/Updates all items in the given collection to this one.
        /// Format: "[key]=[value]"
        /// </summary>
        public void AddRange(IList aoKeyValues)
        {
            AddRange(aoKeyValues, null);
        }

        public void AddRange(IList aoKeyValues, CanAddValue aoCanAdd)
        {
            BeginUpdate();
            try
            {
                // Every element must be a string, or the foreach cast throws. With a predicate the
                // text is parsed first so the predicate sees the key and value, not the raw
                // "key=value" text.
                foreach (string lsValue in aoKeyValues)
                {
                    if (aoCanAdd != null)
                    {
                        DictionaryEntry loEntry = GetEntry(lsValue);
                        if (aoCanAdd(loEntry.Key.ToString(), loEntry.Value))
                            Add(loEntry.Key.ToString(), loEntry.Value);
                    }
                    else
                        Add(lsValue);
                }
            }
            finally
            {
                EndUpdate();
            }
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;
            else if (obj == null || !(obj is PropertyList))
                return false;

            PropertyList loProperty = (PropertyList)obj;
            // Raw stored values are compared, not resolved ones, so two lists that differ only in
            // defaults compare equal.
            if (ioItems.Count != loProperty.Count)
                return false;

            foreach (DictionaryEntry de in ioItems)
            {
                // The key is cast to string, so a non-string key stored in the Hashtable throws
                // InvalidCastException here.
                if (!loProperty.Contains((string)de.Key))
                    return false;

                object o1 = ioItems[de.Key];
                object o2 = loProperty.ioItems[de.Key];

                if (o1 != null && o2 != null)
                {
                    if (!o1.Equals(o2))
                        return false;
                }
                else if (o1 != o2)
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Lists that Equals says are equal hold as many items, so the count is a hash that
            // agrees with Equals.
            return ioItems.Count;
        }


        /// <summary>
        /// Returns the string based content of this property list using ";" and any other given 
        /// separator character as separator.
        /// </summary>
        public override string ToString()
        {
            return ToString(DEFAULT_SEPARATOR);
        }

        /// <summary>
        /// Returns the string based content of this property list using given separator character
        /// </summary>
        public string ToString(string asSeparator)
        {
            string map = CollectionUtils.ToString(this, asSeparator, "");
            // An empty list formats as "<empty>". SetString does not treat that text specially: it
            // would add it as a key.
            if (map == "")
                return EMPTY_LIST;
            else
                return map;
        }


        /// <summary>
        /// Sets value of this instance using a string based description.
        /// </summary>
        public void SetString(string asValue)
        {
            SetString(asValue, DEFAULT_SEPARATOR);
        }


        /// <summary>
        /// Sets value of this instance using a string based description
        /// </summary>
        public void SetString(string asValue, string asSeparator)
        {
            BeginUpdate();
            try
            {
                // Splits on every occurrence of the separator and skips empty pieces, so
                // "a=1;;b=2;" adds two items. A null asValue throws here, after BeginUpdate, and
                // the finally still ends the update.
                int liComma = asValue.IndexOf(asSeparator);
                while (liComma >= 0)
                {
                    string lsValue = asValue.Substring(0, liComma);
                    if (lsValue.Length > 0)
                        Add(lsValue);
                    asValue = asValue.Substring(liComma + asSeparator.Length);
                    liComma = asValue.IndexOf(asSeparator);
                }

                if (asValue.Length > 0)
                    Add(asValue);
            }
            finally
            {
                EndUpdate();
            }
        }


        /// <summary>
        /// Adds the given value to the list with data type as string
        /// </summary>
        public void Add(string asText)
        {
            DictionaryEntry loEntry = GetEntry(asText);
            Add(loEntry.Key.ToString(), loEntry.Value);
        }

        /// <summary>
        /// Adds the given key-value pair to the list with data type of the given value
        /// </summary>
        public void Add(string asKey, object asValue)
        {
            if (this.Dictionary.Contains(asKey))
                this[asKey] = asValue;
            else
                Dictionary.Add(asKey, asValue);

            // ItemAdded is raised for both a new key and an overwrite of an existing key, and is
            // suppressed while an update batch is open.
            OnChanged(PropertyListChangeReason.ItemAdded, asKey);
        }


        /// <summary>
        /// Adds given dictionary to this one.
        /// </summary>
        public void Add(IDictionary aoList)
        {
            foreach (DictionaryEntry o in aoList)
                Add(o.Key.ToString(), o.Value);
        }


        /// <summary>
        /// Returns true if the given key exists
        /// </summary>
        public bool Contains(string asKey)
        {
            return Dictionary.Contains(asKey);
        }


        /// <summary>
        /// Returns true if the given value exists
        /// </summary>
        public bool ContainsValue(object aoValue)
        {
            foreach (DictionaryEntry de in Dictionary)
            {
                object loValue = GetValue(de.Key.ToString());
                if (loValue != null)
                {
                    if (loValue.Equals(aoValue))
                        return true;
                }
                else
                {
                    if (aoValue == null)
                        return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Returns number of elements in the list
        /// </summary>
        public int Count
        {
            get
            {
                return this.Dictionary.Count;
            }
        }


        /// <summary>
        /// Copies all node of property list into given array. Array element is a KeyValuePair
        /// </summary>
        public void CopyTo(Array aoArray, int aiIndex)
        {
            if (aoArray == null) throw new ArgumentNullException("aoArray");
            if (aoArray.Rank > 1) throw new ArgumentException("The array cannot be multidimensional.", "aoArray");
            if (aiIndex < 0) throw new ArgumentOutOfRangeException("aiIndex", aiIndex, "Index out of range.");
            // Enforces the ICollection.CopyTo contract. Each element is a DictionaryEntry holding
            // the resolved value, with the default used when the stored value is null.
            if ((aoArray.Length - aiIndex) < this.Dictionary.Count)
                throw new ArgumentException("The number of elements in the source is greater than the available space from index to the end of the destination array.", "aoArray");

            int liIndex = aiIndex;
            foreach (DictionaryEntry de in this.Dictionary)
                aoArray.SetValue(new DictionaryEntry(de.Key, GetValue(de.Key.ToString())), liIndex++);
        }


        /// <summary>
        /// Copies elements of this list into another IDictionary
        /// </summary>
        public void CopyTo(IDictionary aoList)
        {
            foreach (DictionaryEntry de in this.Dictionary)
                aoList.Add(de.Key, GetValue(de.Key.ToString()));
        }


        /// <summary>
        /// Copies elements of this list into another IDictionary
        /// </summary>
        public void CopyTo<K, V>(IDictionary<K, V> aoList)
        {
            foreach (DictionaryEntry de in this.Dictionary)
                aoList.Add((K)de.Key, (V)GetValue(de.Key.ToString()));
        }

        /// <summary>
        /// Returns an enumerator to go over the key-value pairs stored in the list.
        /// </summary>
        public IDictionaryEnumerator GetEnumerator()
        {
            return new PropertyListEnumerator(this);
        }


        /// <summary>
        /// Removes all the elements in the list.
        /// </summary>
        public void Clear()
        {
            // Clearing removes items, defaults and non-serialized names, and leaves metadata and
            // cached wrappers in place.
            this.Dictionary.Clear();
            Defaults.Clear();
            NonSerialized.Clear();

            OnChanged(PropertyListChangeReason.Clear, "");
        }


        /// <summary>
        /// Removes key-value pair for the given key from the list.
        /// </summary>
        public void Remove(string asKey)
        {
            // Removing a key also drops its default and its non-serialized mark, so adding the key
            // again does not bring back an old default.
            this.Dictionary.Remove(asKey);
            Defaults.Remove(asKey);
            NonSerialized.Remove(asKey);

            OnChanged(PropertyListChangeReason.ItemRemoved, asKey);
        }
        #endregion

        #region Serialization / Deserialization

        /// <summary>
        /// Serializes this class.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The keys written here must match the ones read in the deserialization constructor.
            // The NonSerialized list is stored but does not filter which items are written.
            info.AddValue("Items", Dictionary);
            info.AddValue("Defaults", Defaults.Values);
            info.AddValue("NonSerialized", NonSerialized);
            info.AddValue("MetaData", ioMetaData.MetaData);
        }
        #endregion

        #region private methods

        //
        // The underlining dictionary object that stores key-value pairs as object-object
        // It is marked as 'protected' so that it can be accessed by the childen of this class
        //
        protected IDictionary Dictionary
        {
            get { return ioItems; }
        }


        //
        // Internal Helper routine: parses the give text and returns a object that has the name first and value second
        // The text format is [name]=[value]"
        //
        protected DictionaryEntry GetEntry(string asText)
        {
            string key;
            string valueStr = null;

            // get name value pair
            int indexPos = asText.IndexOf("=");
            // The "=" must be at index 1 or later; text such as "=x" or text without "=" becomes a
            // key with a null value. Only the first "=" splits, so "a=b=c" gives key "a" and value
            // "b=c".
            if (indexPos > 0)
            {
                key = asText.Substring(0, indexPos);
                valueStr = asText.Substring(indexPos + 1);

                // The literal text "null" is read back as a real null, matching the NULL_VALUE
                // constant.
                if (valueStr == NULL_VALUE)
                    valueStr = null;
            }
            else
                key = asText;

            return new DictionaryEntry(key, valueStr);
        }

        /// <summary>
        /// Return type custom value for the given keu, default converted value.
        /// </summary>
        protected object GetValue(string asKey)
        {
            // A default is used only when the key is present with a null value; a key missing from
            // Dictionary returns null even if Defaults holds a value for it.
            object loValue = null;
            if (Dictionary.Contains(asKey))
            {
                loValue = Dictionary[asKey];
                if (loValue == null && Defaults.ContainsKey(asKey))
                    loValue = Defaults[asKey];
            }
            return loValue;
        }


        /// <summary>
        /// Helper routine to return type safe singleton objects for all your type-safe value retrievals.
        /// It caches the type safe property interface, so that next time a property of the same type
        /// is retrieved, it is not created again.
        /// </summary>
        protected AsProperty GetAsProperty(Type atProperty)
        {
            // Locking means at most one wrapper per type is created. The read after the lock is
            // done without it, but the entry is never removed once added.
            lock (ioPropTypes)
            {
                // Each wrapper type must have a public constructor that takes one IDictionary, and
                // this instance is passed as that argument.
                if (!ioPropTypes.ContainsKey(atProperty))
                    ioPropTypes.Add(atProperty, Activator.CreateInstance(atProperty, new object[] { this }));
            }

            return (AsProperty)ioPropTypes[atProperty];
        }


        protected virtual void OnChanged(PropertyListChangeReason aoChangeReason, string asKey)
        {
            if (Changed != null && iiUpdateCount == 0)
            {
                PropertyListChangedEventArgs e = new PropertyListChangedEventArgs(aoChangeReason, asKey);
                Changed(this, e);
            }
        }
        #endregion

        #region IDictionary interface support

        object IDictionary.this[object key]
        {
            get { return this[key.ToString()]; }
            set { this[key.ToString()] = value; }
        }

        ICollection IDictionary.Keys
        {
            get { return ioItems.Keys; }
        }

        ICollection IDictionary.Values
        {
            get
            {
                ArrayList loList = new ArrayList();
                foreach (object o in Values)
                    loList.Add(o);

                return loList;
            }
        }

        bool IDictionary.IsReadOnly
        {
            get { return this.Dictionary.IsReadOnly; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return this.Dictionary.IsFixedSize; }
        }

        void IDictionary.Remove(object key)
        {
            Remove(key.ToString());
        }

        bool IDictionary.Contains(object key)
        {
            return Contains(key.ToString());
        }

        void IDictionary.Add(object key, object value)
        {
            Add(key.ToString(), value);
        }

        bool ICollection.IsSynchronized
        {
            get { return Dictionary.IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return Dictionary.SyncRoot; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Child Classes

        /// <summary>
        /// A custom Enumerator class that we use to enumerate all elements of this list
        /// </summary>
        protected class PropertyListEnumerator : IDictionaryEnumerator
        {
            private PropertyList ioOwner;
            private DictionaryEntry[] ioEntries;
            private int iiCursor = -1;

            public PropertyListEnumerator(PropertyList aoOwner)
            {
                ioOwner = aoOwner;
                // The enumerator works on a snapshot, so changing the list while enumerating does
                // not throw; those changes are just not seen.
                ioEntries = new DictionaryEntry[aoOwner.Dictionary.Count];
                ioOwner.CopyTo(ioEntries, 0);
            }

            public object Key
            {
                get { return Entry.Key; }
            }

            public object Value
            {
                get { return Entry.Value; }
            }

            public DictionaryEntry Entry
            {
                // Reading Entry before MoveNext, or after it has returned false, throws
                // IndexOutOfRangeException.
                get { return ioEntries[iiCursor]; }
            }

            public void Reset()
            {
                iiCursor = -1;
            }

            public object Current
            {
                get { return Entry; }
            }

            public bool MoveNext()
            {
                return (++iiCursor < ioEntries.Length);
            }
        }


        #endregion


        #region Defaults Child Class

        /// <summary>
        /// Defaults child class consisting of all default related methods and properties.
        /// </summary>
        public class PropertyListDefaults
        {
            public PropertyListDefaults(PropertyList aoOwner)
            {
                ioOwner = aoOwner;
            }

            /// <summary>
            /// Indexd property to access default values of properties. 
            /// </summary>
            public object this[object aoKey]
            {
                get { return ioDefaults[aoKey]; }
                set
                {
                    if (ioDefaults.ContainsKey(aoKey))
                        ioDefaults[aoKey] = value;
                    else
                        ioDefaults.Add(aoKey, value);

                    // Setting a default also adds the key to the owner with a null value (Add with
                    // no "=" text), which is what lets GetValue fall back to this default.
                    if (!ioOwner.Contains(aoKey.ToString()))
                        ioOwner.Add(aoKey.ToString());
                }
            }


            protected internal bool ContainsKey(object asKey)
            {
                return ioDefaults.ContainsKey(asKey);
            }


            protected internal void Clear()
            {
                ioDefaults.Clear();
            }

            protected internal void Remove(string asKey)
            {
                ioDefaults.Remove(asKey);
            }

            protected internal Hashtable Values
            {
                get { return ioDefaults; }
                set { ioDefaults = value; }
            }

            private PropertyList ioOwner;
            private Hashtable ioDefaults = new Hashtable();
        }
        #endregion


        #region Type Safe Child Classes

        public class AsProperty
        {
            protected IDictionary ioOwner = null;

            public AsProperty(IDictionary aoOwner)
            {
                ioOwner = aoOwner;
            }
        }


        public class AsBoolProperty : AsProperty
        {
            public AsBoolProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public bool this[string asKey]
            {
                get
                {
                    // The owner's indexer returns the resolved value, with the default applied.
                    // Null becomes false; a string must be "True" or "False" in any case, or
                    // FormatException is thrown.
                    object loValue = ioOwner[asKey];
                    if (loValue == null)
                        return false;
                    else
                        return Convert.ToBoolean(loValue);
                }
                set
                {
                    ioOwner[asKey] = value;
                }
            }
        }

        public class AsStringProperty : AsProperty
        {
            public AsStringProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public string this[string asKey]
            {
                get
                {
                    object loValue = ioOwner[asKey];
                    if (loValue == null)
                        return "";
                    else
                        return Convert.ToString(loValue);
                }
                set
                {
                    ioOwner[asKey] = value;
                }
            }
        }

        public class AsOrdinalProperty : AsProperty
        {
            public AsOrdinalProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            /// <summary>
            /// Null becomes 0. Conversion goes through Int64, so AsInt throws OverflowException for
            /// values outside the Int32 range, for example 3000000000.
            /// </summary>
            protected long GetValue(string asKey)
            {
                object loValue = ioOwner[asKey];
                if (loValue == null)
                    return 0;
                else
                    return Convert.ToInt64(loValue);
            }
        }

        public class AsIntProperty : AsOrdinalProperty
        {
            public AsIntProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public int this[string asKey]
            {
                get { return Convert.ToInt32(GetValue(asKey)); }
                set { ioOwner[asKey] = value; }
            }
        }

        public class AsLongProperty : AsOrdinalProperty
        {
            public AsLongProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public long this[string asKey]
            {
                get { return GetValue(asKey); }
                set { ioOwner[asKey] = value; }
            }
        }

        public class AsRealProperty : AsProperty
        {
            public AsRealProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            protected double GetValue(string asKey)
            {
                object loValue = ioOwner[asKey];
                if (loValue == null)
                    return 0;
                else
                    return Convert.ToDouble(loValue);
            }
        }

        public class AsFloatProperty : AsRealProperty
        {
            public AsFloatProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public float this[string asKey]
            {
                // Converting to double and then casting to float can lose precision, and values
                // outside the float range become infinity.
                get { return (float)GetValue(asKey); }
                set { ioOwner[asKey] = value; }
            }
        }

        public class AsDoubleProperty : AsRealProperty
        {
            public AsDoubleProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public double this[string asKey]
            {
                get { return GetValue(asKey); }
                set { ioOwner[asKey] = value; }
            }
        }

        public class AsDateTimeProperty : AsProperty
        {
            public AsDateTimeProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public DateTime this[string asKey]
            {
                get
                {
                    object loValue = ioOwner[asKey];
                    // DateTime has no neutral default here, so a null value throws instead of
                    // returning MinValue.
                    if (loValue == null)
                        throw new NullReferenceException("Property value is null.");

                    return Convert.ToDateTime(loValue);
                }
                set { ioOwner[asKey] = value; }
            }
        }

        public class AsPropertyListProperty : AsProperty
        {
            public AsPropertyListProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public PropertyList this[string asKey]
            {
                // A direct cast: a stored non-PropertyList value, such as a JSON object loaded by
                // FromJson, throws InvalidCastException.
                get { return (PropertyList)ioOwner[asKey]; }
                set { ioOwner[asKey] = value; }
            }
        }


        public class AsDecimalProperty : AsProperty
        {
            public AsDecimalProperty(IDictionary aoOwner)
                : base(aoOwner)
            {
            }

            public decimal this[string asKey]
            {
                get
                {
                    object loValue = ioOwner[asKey];
                    if (loValue == null)
                        return 0;
                    else
                        return Convert.ToDecimal(loValue);
                }
                set { ioOwner[asKey] = value; }
            }
        }

        #endregion

        /// <summary>
        /// Filter used by the AddRange overloads; returning false skips that entry.
        /// </summary>
        public delegate bool CanAddValue(string asKey, object aoValue);
    }
}
