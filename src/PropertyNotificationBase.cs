/*
 * Raises PropertyChanged for property setters and provides static readers that pull typed values
 * out of a property-list dictionary, with a default for a missing key. CheckPropertyChanged is the
 * shared path for setters: it stores and announces a value only when the value differs. The
 * readers handle failure differently: the numeric readers log a parse failure and return the
 * default, while the bool and byte-array readers cast directly.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Com.Apple.DTConfigKit {
  public abstract class PropertyNotificationBase : INotifyPropertyChanged {
    private PropertyChangedEventHandler eventHandler;
    public event PropertyChangedEventHandler PropertyChanged {
      // Subscribing and unsubscribing are synchronized on the instance.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add { eventHandler += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove { eventHandler -= value; }
    }

    protected bool CheckPropertyChanged<T>(string propertyName, ref T oldValue, ref T newValue) {
      bool result = false;
      if(oldValue == null && newValue == null) {
        result = false;
      }
      // Example: old "a" and new "a" leave the field as it is and raise nothing; old "a" and new
      // null store null and fire, since "a".Equals(null) is false. Returns whether the value was
      // stored.
      if((oldValue == null && newValue != null) || (oldValue != null && !oldValue.Equals(newValue))) {
        oldValue = newValue;
        FirePropertyChanged(propertyName);
        result = true;
      }
      return result;
    }

    protected void FirePropertyChanged(string propertyName) {
      if(eventHandler != null) {
        eventHandler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    protected static float SingleForKey(IDictionary<object, object> d, Object key, float defaultValue) {
      try {
        // Empty text counts as missing; any conversion exception is logged and gives the default.
        if(d.ContainsKey(key) && d[key] != null && d[key].ToString().Length > 0) {
          return Convert.ToSingle(d[key]);
        } else {
          return defaultValue;
        }
      } catch(Exception e) {
        ConfigKitSettings.Log.ErrorException("Could not parse value for " +
          " key: " + key + (d.ContainsKey(key) ? " and value: " + d[key] : " because it is not in the dictionary") + ". The exception is: ", e);
        return defaultValue;
      }
    }

    protected static string StringForKey(IDictionary<object, object> d, Object key, string defaultValue) {
      if(d.ContainsKey(key) && d[key] != null) {
        return d[key].ToString();
      } else {
        return defaultValue;
      }
    }

    protected static int IntForKey(IDictionary<object, object> d, Object key, int defaultValue) {
      // The value is parsed from its ToString text, so stored ints and numeric strings both work;
      // only a FormatException is caught and logged.
      var typeString = StringForKey(d, key, "");
      try {
        if(typeString.Length > 0) {
          return int.Parse(typeString);
        } else {
          return defaultValue;
        }
      } catch(System.FormatException e) {
        ConfigKitSettings.Log.ErrorException("Cannot parse value: " + typeString + " for key: " + key + " exception: ", e);
        return defaultValue;
      }
    }

    protected static bool BooleanForKey(IDictionary<object, object> d, Object key, bool defaultValue) {
      if(d.ContainsKey(key) && d[key] != null) {
        // A value that is not a bool throws InvalidCastException.
        return (bool)d[key];
      } else {
        return defaultValue;
      }
    }

    protected static byte[] ByteArrayForKey(IDictionary<object, object> d, Object key, byte[] defaultValue) {
      if(d.ContainsKey(key) && d[key] != null) {
        // A value that is not a byte array throws InvalidCastException.
        return (byte[])d[key];
      } else {
        return defaultValue;
      }
    }
  }
}
