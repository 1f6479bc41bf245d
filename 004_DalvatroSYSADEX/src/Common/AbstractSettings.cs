/*
 * Builds a settings object whose values live in one shared PropertyList. Each constructor seeds
 * that list from one of four sources: another list, a named section read through
 * PropertyList.GetSection, an XML file in an assembly's folder, or a given file. Every constructor
 * also runs InitSettings and then reflects over the concrete class to register defaults and
 * non-serialized keys. XmlPropertySerializer moves the list to and from files, streams and
 * embedded resources, and Expand fills "{key}" placeholders in text from the current values.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;

using Dalvatro.SYSADEX.Util;

namespace Dalvatro.SYSADEX.Common
{
    public abstract class AbstractSettings
    {
        private PropertyList ioItems;

        /// <summary>
        /// Called from every constructor before attribute processing. Because the base constructor
        /// invokes it, it runs before the body of the derived class's constructor.
        /// </summary>
        protected abstract void InitSettings();

        public AbstractSettings(PropertyList aoItems)
        {
            ioItems = new PropertyList();
            // Entries are added before InitSettings and ProcessAttributes run; a null list simply
            // starts empty.
            if (aoItems != null) ioItems.AddRange(aoItems);

            InitSettings();
            ProcessAttributes();
        }

        public AbstractSettings(Assembly aoAssembly)
            : this(aoAssembly, "Settings.xml")
        {}

        public AbstractSettings(Assembly aoAssembly, string asFileName)
        {
            // The file name is joined to the folder that FileUtils.GetCodeBaseAbsolutePath gives
            // for the assembly.
            String lsFilePath = Path.Combine(FileUtils.GetCodeBaseAbsolutePath(aoAssembly), asFileName);

            ioItems = new PropertyList();
            InitSettings();
            ProcessAttributes();

            // Loaded after defaults are registered; a missing file makes this return false, which
            // is ignored, so only the defaults remain.
            LoadPropertiesFromFile(lsFilePath);
        }

        public AbstractSettings(String asSectionName)
            : this(PropertyList.GetSection(asSectionName))
        {}

        public AbstractSettings(FileInfo aoFile)
        {
            ioItems = new PropertyList();
            InitSettings();
            ProcessAttributes();

            LoadPropertiesFromFile(aoFile.FullName);
        }

        public PropertyList Items
        {
            get { return ioItems; }
        }

        public PropertyList.PropertyListDefaults Defaults
        {
            get { return ioItems.Defaults; }
        }

        public List<string> NonSerialized
        {
            get { return ioItems.NonSerialized; }
        }

        public override string ToString()
        {
            return ioItems.ToString();
        }

        public bool IsEmpty(String asKey)
        {
            return ioItems.IsEmpty(asKey);
        }

        public bool LoadPropertiesFromFile(string asFileName)
        {
            return LoadPropertiesFromFile(asFileName, null);
        }

        public bool LoadPropertiesFromFile(string asFileName, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            // A new serializer per call writes straight into the shared list, so handlers attached
            // here do not stay for later loads.
            XmlPropertySerializer oSerializer = new XmlPropertySerializer(ioItems);
            
            if (aoHandler != null) oSerializer.DeserializeValue += aoHandler;

            // When the file is absent this returns false without touching the list; exceptions
            // from Load propagate to the caller.
            if (File.Exists(asFileName))
            {
                oSerializer.Load(asFileName);
                return true;
            }
            else return false;
        }

        public bool AddPropertiesFromFile(string asFileName)
        {
            return AddPropertiesFromFile(asFileName, null);
        }

        public bool AddPropertiesFromFile(string asFileName, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            // Unlike LoadPropertiesFromFile, the file is read into an empty list first and merged
            // into the shared one with AddRange only after Load finishes.
            PropertyList loSettings = new PropertyList();
            XmlPropertySerializer oSerializer = new XmlPropertySerializer(loSettings);
            if (aoHandler != null) oSerializer.DeserializeValue += aoHandler;
            if (File.Exists(asFileName))
            {
                oSerializer.Load(asFileName);
                ioItems.AddRange(loSettings);
                return true;
            }
            else return false;
        }

        public bool LoadPropertiesFromResource(string asResourceName, Assembly aoAssembly)
        {
            return LoadPropertiesFromResource(null, asResourceName, aoAssembly);
        }

        public bool LoadPropertiesFromResource(string asResourceName, Assembly aoAssembly, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            return LoadPropertiesFromResource(null, asResourceName, aoAssembly, aoHandler);
        }

        public bool LoadPropertiesFromResource(Type atType, string asResourceName, Assembly aoAssembly)
        {
            return LoadPropertiesFromResource(atType, asResourceName, aoAssembly, null);
        }

        public bool LoadPropertiesFromResource(Type atType, string asResourceName, Assembly aoAssembly, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            XmlPropertySerializer oSerializer = new XmlPropertySerializer(ioItems);
            if (aoHandler != null) oSerializer.DeserializeValue += aoHandler;
            // atType may be null, as the shorter overloads pass it; how it is used to find the
            // resource is up to LoadResource.
            return oSerializer.LoadResource(atType, asResourceName, aoAssembly);
        }

        public void SavePropertiesToFile(string asFileName)
        {
            SavePropertiesToFile(asFileName, null);
        }

        public void SavePropertiesToFile(string asFileName, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            FileInfo loFile = new FileInfo(asFileName);
            // FileInfo.OpenWrite does not truncate, so an existing file is deleted first to keep
            // stale bytes of a longer old file from trailing the new content. Disposing the writer
            // closes the file.
            if (loFile.Exists) loFile.Delete();
            using (StreamWriter loWriter = new StreamWriter(loFile.OpenWrite()))
                SavePropertiesToStream(loWriter, aoHandler);
        }

        public void SavePropertiesToStream(StreamWriter aoStream, EventHandler<SerializeValueEventArgs> aoHandler)
        {
            XmlPropertySerializer oSerializer = new XmlPropertySerializer(Items);
            // Saving raises SerializeValue, where loading raises DeserializeValue; the stream is
            // left open for the caller.
            if (aoHandler != null) oSerializer.SerializeValue += aoHandler;
            oSerializer.Save(aoStream);
        }

        public string Expand(string asText)
        {
            return Expand(asText, null);
        }

        /// <summary>
        /// Each key's placeholder "{key}" is replaced in turn; null values become empty text and
        /// placeholders with no matching key are left as they are. With Host = "srv" and Port = 80,
        /// "{Host}:{Port}/{Path}" becomes "srv:80/{Path}" when Path is not a key. Without a
        /// provider, Convert.ToString uses the current culture.
        /// </summary>
        public string Expand(string asText, IFormatProvider provider)
        {
            foreach (string lKey in ioItems.Keys)
            {
                string lPattern = "{" + lKey + "}";
                if (asText.Contains(lPattern))
                {
                    object oObj = ioItems[lKey];
                    if (oObj != null)
                    {
                        if (provider != null)
                            asText = asText.Replace(lPattern, Convert.ToString(oObj, provider));
                        else
                            asText = asText.Replace(lPattern, Convert.ToString(oObj));
                    }
                    else
                        asText = asText.Replace(lPattern, "");
                }
            }
            return asText;
        }

        private void ProcessAttributes()
        {
            // Walks from the concrete class up to, but not including, AbstractSettings; at each
            // level GetProperties also returns the public properties that level inherits.
            for (Type loType = GetType(); loType != typeof(AbstractSettings); loType = loType.BaseType)
            {
                Type[] loNestedTypes = loType.GetNestedTypes(BindingFlags.Public | BindingFlags.Instance);
                foreach (Type loNestedType in loNestedTypes)
                {
                    string lName;

                    // A name containing "Settings" after its first character is cut there, so
                    // "MailSettings" gives the prefix "Mail", while a type named just "Settings"
                    // (found at index 0) keeps its full name.
                    int lLocation = loNestedType.Name.IndexOf("Settings");
                    if (lLocation > 0) lName = loNestedType.Name.Substring(0, lLocation);
                    else lName = loNestedType.Name;

                    ProcessProperties(lName, loNestedType.GetProperties(BindingFlags.Public | BindingFlags.Instance));
                }

                ProcessProperties("", loType.GetProperties(BindingFlags.Public | BindingFlags.Instance));
            }
        }

        private void ProcessProperties(string asName, PropertyInfo[] aoProps)
        {
            // Keys become "prefix.Property", e.g. "Mail.Host", or just the property name for the
            // class's own properties.
            if (!String.IsNullOrEmpty(asName)) asName += ".";

            foreach (PropertyInfo loProp in aoProps)
            {
                object[] loAttrs = loProp.GetCustomAttributes(false);
                foreach (object loAttr in loAttrs)
                {
                    if (loAttr is DefaultSettingValueAttribute)
                    {
                        string lsDefaultValue = ((DefaultSettingValueAttribute)loAttr).Value;
                        // Stored as the text written in the attribute.
                        Defaults[asName + loProp.Name] = lsDefaultValue;
                    }
                    else if (loAttr is NonSerializedPropertyAttribute)
                        NonSerialized.Add(asName + loProp.Name);
                }
            }
        }

    }
}
