/*
 * Runs WQL queries against the root\CIMV2 namespace, building the query text by joining the class
 * name and the optional filter. GetWMI copies every property of each result object into name/value
 * lists. GetWMIValue reads one property per object, GetSearchWMIValue returns one property from
 * the first object that matches a key value, and GetOwner calls the GetOwner method on the first
 * matching object. Each method catches every exception and returns what it has so far or an empty
 * default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace QUABEVEL
{
    public static class Class_WMI
    {
        /// <summary>
        /// Holds one property name and its value; GetWMI stores an empty string instead of null for
        /// the value.
        /// </summary>
        public struct Struct_WMI
        {
            private string _WMI_Name;
            private object _WMI_Value;

            public string Name
            {
                get { return _WMI_Name; }
                set { _WMI_Name = value; }
            }
            public object Value
            {
                get { return _WMI_Value; }
                set { _WMI_Value = value; }
            }
        }
        /// <summary>
        /// Returns one list per result object, in query order. A failure before sizing returns an
        /// empty array; a failure later leaves the remaining slots null.
        /// </summary>
        internal static List<Struct_WMI>[] GetWMI(string ClassName, string Filter)
        {
            List<Struct_WMI>[] SWMIs = new List<Struct_WMI>[0];

            try
            {
                ManagementObjectSearcher Searcher = null;
                int WMI_Read_Count = 0;

                if (string.IsNullOrEmpty(Filter))
                    Searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);
                else
                    Searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName + " WHERE " + Filter);

                // The array is sized from one Get() call and filled from a second one. If the
                // second call yields more objects, indexing throws, and the catch returns the
                // entries filled so far.
                SWMIs = new List<Struct_WMI>[Searcher.Get().Count];

                foreach (ManagementObject WMIObject in Searcher.Get())
                {
                    SWMIs[WMI_Read_Count] = new List<Struct_WMI>();

                    foreach (PropertyData p in WMIObject.Properties)
                    {
                        Struct_WMI WMI = new Struct_WMI();
                        WMI.Name = p.Name;
                        if (p.Value == null)
                            WMI.Value = "";
                        else
                            WMI.Value = p.Value;
                        SWMIs[WMI_Read_Count].Add(WMI);
                    }
                    WMI_Read_Count++;
                }
            }
            catch { }
            return SWMIs;
        }
        /// <summary>
        /// Returns one string per result object. It starts as a single empty string, so a failure
        /// before the count is known returns [""]. An exception part-way through, such as an
        /// unknown KeyName, leaves the later slots null.
        /// </summary>
        internal static string[] GetWMIValue(string ClassName, string KeyName)
        {
            int WMI_Read_Count = 0;
            string[] ReturnValue = new string[1]; ReturnValue[0] = "";

            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);
                ReturnValue = new string[Searcher.Get().Count];

                foreach (ManagementObject WMIObject in Searcher.Get())
                {
                    // A null property becomes an empty string.
                    ReturnValue[WMI_Read_Count] = Convert.ToString(WMIObject[KeyName]);
                    WMI_Read_Count++;
                }
            }
            catch { }
            return ReturnValue;
        }
        /// <summary>
        /// Compares the string form of Match_KeyName with ordinal, case-sensitive Equals. An object
        /// that matches but has a null Search_KeyName is skipped and the scan goes on. A null
        /// Match_KeyValue throws inside the try, so the method returns "".
        /// </summary>
        internal static string GetSearchWMIValue(string ClassName, string Match_KeyName, string Match_KeyValue, string Search_KeyName)
        {
            try
            {
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName);

                foreach (ManagementObject WMIObject in Searcher.Get())
                {
                    if (Match_KeyValue.Equals(WMIObject[Match_KeyName]?.ToString()))
                    {
                        if (WMIObject[Search_KeyName] != null)
                        {
                            return WMIObject[Search_KeyName].ToString();
                        }
                    }
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Unlike GetWMI, this always appends " WHERE " + Filter, so an empty Filter yields an
        /// invalid query, and the catch turns that into "".
        /// </summary>
        internal static string GetOwner(string ClassName, string Filter)
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM " + ClassName + " WHERE " + Filter);

                if (searcher != null)
                {
                    ManagementObject mo = searcher.Get().OfType<ManagementObject>().FirstOrDefault();
                    if (mo != null)
                    {
                        object[] owner_info = new string[2];
                        int result = Convert.ToInt32(mo.InvokeMethod("GetOwner", owner_info));
                        if (result == 0)
                            return string.Join(@"\", owner_info.Reverse().ToArray());
                    }
                }
            }
            catch { }
            return "";
        }
    }
}
