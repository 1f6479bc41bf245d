/*
 * Stores lists and dictionaries as the named values of one registry key and reads them back with a
 * cast to the element type. Both setters first remove every value of the key, leaving subkeys
 * alone, so the key afterwards holds only the new items.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalvatro.SYSADEX.Util
{
    public static class RegistryUtils
    {
        public static ICollection<T> GetValueList<T>(RegistryKey aoKey)
        {
            ICollection<T> loWordList = new List<T>();
            string[] lccValuesNames = aoKey.GetValueNames();
            foreach (string lsValueName in lccValuesNames)
                loWordList.Add((T)aoKey.GetValue(lsValueName, null));

            return loWordList;
        }

        public static void SetValueList(RegistryKey aoKey, ICollection<String> aoList)
        {
            SetValueList(aoKey, aoList, RegistryValueKind.String);
        }

        public static void SetValueList<T>(RegistryKey aoKey, ICollection<T> aoItems, RegistryValueKind aeValueKind)
        {
            ClearKey(aoKey);

            int liPointer = 0;
            foreach (T lsWord in aoItems)
            {
                // Items are named "0", "1", "2" and so on, in enumeration order; an empty
                // collection leaves the key with no values.
                aoKey.SetValue(liPointer.ToString(), lsWord, aeValueKind);
                liPointer++;
            }
        }

        public static void ClearKey(RegistryKey aoKey)
        {
            String[] lccValuesNames = aoKey.GetValueNames();
            foreach (String lsValueName in lccValuesNames)
                aoKey.DeleteValue(lsValueName);
        }

        public static IDictionary<String, T> GetDictionary<T>(RegistryKey aoKey)
        {
            IDictionary<String, T> locTo = new Dictionary<String, T>();
            String[] lccValuesNames = aoKey.GetValueNames();
            foreach (String lsValueName in lccValuesNames)
                locTo.Add(lsValueName, (T)aoKey.GetValue(lsValueName, null));
            // Value names are unique within a key, so Add never meets a duplicate here.
            return locTo;
        }

        public static void SetDictionary(RegistryKey aoKey, IDictionary<String, String> aoValues)
        {
            SetDictionary(aoKey, aoValues, RegistryValueKind.String);
        }

        public static void SetDictionary<T>(RegistryKey aoKey, IDictionary<String, T> aoValues, RegistryValueKind aeValueKind)
        {
            ClearKey(aoKey);
            foreach (KeyValuePair<String, T> p in aoValues)
                aoKey.SetValue(p.Key, p.Value, aeValueKind);
        }
    }
}
