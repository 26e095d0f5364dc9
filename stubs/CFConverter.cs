// Stand-in for Apple's CoreFoundation bridge (Com.Apple.CoreFoundation.CFConverter), which cannot
// be had here. It converts between the managed types the library uses and XML property lists,
// handing the plist reading and writing on to the plist-cil package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Claunia.PropertyList;

namespace Com.Apple.CoreFoundation
{
    public static class CFConverter
    {
        public static IDictionary<object, object> ManagedPropertyListFromXMLData(byte[] data)
        {
            return (IDictionary<object, object>)ToManaged(PropertyListParser.Parse(data));
        }

        public static string XMLStringFromManagedPropertyList(object plist)
        {
            return ToPlist(plist).ToXmlPropertyList();
        }

        public static byte[] XMLDataFromManagedPropertyList(object plist)
        {
            return Encoding.UTF8.GetBytes(XMLStringFromManagedPropertyList(plist));
        }

        static object ToManaged(NSObject o)
        {
            if (o is NSDictionary) {
                var d = new Dictionary<object, object>();
                foreach (var entry in (NSDictionary)o) {
                    d.Add(entry.Key, ToManaged(entry.Value));
                }
                return d;
            }
            if (o is NSArray) {
                var l = new List<object>();
                foreach (NSObject item in (NSArray)o) {
                    l.Add(ToManaged(item));
                }
                return l;
            }
            if (o is NSNumber) {
                var n = (NSNumber)o;
                if (n.isBoolean()) {
                    return n.ToBool();
                }
                if (n.isReal()) {
                    return n.ToDouble();
                }
                long value = n.ToLong();
                return value >= int.MinValue && value <= int.MaxValue ? (object)(int)value : value;
            }
            if (o is NSDate) {
                return ((NSDate)o).Date.ToLocalTime();
            }
            if (o is NSData) {
                return ((NSData)o).Bytes;
            }
            return o.ToString();
        }

        static NSObject ToPlist(object o)
        {
            if (o is IDictionary) {
                var d = new NSDictionary();
                foreach (DictionaryEntry entry in (IDictionary)o) {
                    if (entry.Value != null) {
                        d.Add(entry.Key.ToString(), ToPlist(entry.Value));
                    }
                }
                return d;
            }
            if (o is byte[]) {
                return new NSData((byte[])o);
            }
            if (o is IList) {
                var a = new NSArray(((IList)o).Count);
                foreach (object item in (IList)o) {
                    if (item != null) {
                        a.Add(ToPlist(item));
                    }
                }
                return a;
            }
            if (o is bool) {
                return new NSNumber((bool)o);
            }
            if (o is int || o is long) {
                return new NSNumber(Convert.ToInt64(o));
            }
            if (o is double || o is float) {
                return new NSNumber(Convert.ToDouble(o));
            }
            if (o is DateTime) {
                return new NSDate(((DateTime)o).ToUniversalTime());
            }
            return new NSString(o.ToString());
        }
    }
}
