/*
 * Base for data objects identified by a Guid, which is read from and written to a property-list
 * dictionary under PayloadUUID. Its key readers wrap the static readers of
 * PropertyNotificationBase and remove each key once it is read, so subclasses consume an input
 * dictionary step by step. It also loads a dictionary from a plist embedded in its own assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Apple.CoreFoundation;
using System.Reflection;

namespace Com.Apple.DTConfigKit {
  public class PHBData : PropertyNotificationBase, ICloneable {
    public const string kPayloadUUID = "PayloadUUID";

    private Guid uuid;

    public void generateUUID() {
      this.UUID = Guid.NewGuid();
    }

    #region Properties
    public Guid UUID {
      get {
        return uuid;
      }
      set {
        CheckPropertyChanged("UUID", ref uuid, ref value);
      }
    }
    #endregion

    #region Methods
    public PHBData() {
      generateUUID();
    }

    public PHBData(IDictionary<object, object> d) {
      // The UUID is taken only from a string value; a missing or non-string value gets a fresh
      // Guid. The key is removed in both cases.
      if(d.ContainsKey(kPayloadUUID)) {
        object uuidObject = d[kPayloadUUID];
        if(uuidObject is string) {
          this.UUID = new Guid((string)uuidObject);
        } else {
          generateUUID();
        }
        d.Remove(kPayloadUUID);
      } else {
        generateUUID();
      }
    }

    public virtual IDictionary<object, object> ToDictionary() {
      IDictionary<object, object> d = new Dictionary<object, object>();
      // Written in upper case; the dictionary constructor parses it back in either case.
      d.Add(kPayloadUUID, this.UUID.ToString().ToUpper());
      return d;
    }

    public override String ToString() {
      String result = base.ToString();
      result += "\n\tGUID: " + this.UUID.ToString();
      return result;
    }

    /// <summary>
    /// These instance readers hide the static readers of the same signature, so calls from
    /// subclasses land here and consume the key.
    /// </summary>
    protected string StringForKey(IDictionary<object, object> d, Object key, string defaultValue) {
      string result = PropertyNotificationBase.StringForKey(d, key, defaultValue);
      d.Remove(key);
      return result;
    }

    protected bool BooleanForKey(IDictionary<object, object> d, Object key, bool defaultValue) {
      bool result = PropertyNotificationBase.BooleanForKey(d, key, defaultValue);
      d.Remove(key);
      return result;
    }

    protected float SingleForKey(IDictionary<object, object> d, Object key, float defaultValue) {
      float result = PropertyNotificationBase.SingleForKey(d, key, defaultValue);
      d.Remove(key);
      return result;
    }

    protected int IntForKey(IDictionary<object, object> d, Object key, int defaultValue) {
      int result = PropertyNotificationBase.IntForKey(d, key, defaultValue);
      d.Remove(key);
      return result;
    }

    protected byte[] ByteArrayForKey(IDictionary<object, object> d, Object key, byte[] defaultValue) {
      byte[] result = PropertyNotificationBase.ByteArrayForKey(d, key, defaultValue);
      d.Remove(key);
      return result;
    }

    public object Clone() {
      return new PHBData();
    }

    public IDictionary<object, object> GetResourcePlistNamed(string name) {
      IDictionary<object, object> dict = null;
      // Returns null when the name is null or empty, when no embedded resource has exactly this
      // name, or when the stream is empty.
      if(name != null && name.Length > 0) {
        var assembly = Assembly.GetAssembly(typeof(PHBData));
        var names = assembly.GetManifestResourceNames();
        if(names.Contains(name)) {
          using(var stream = assembly.GetManifestResourceStream(name)) {
            if(stream.Length > 0) {
              byte[] bytes = new byte[stream.Length];
              stream.Read(bytes, 0, (int)stream.Length);
              if(bytes.Length > 0) {
                dict = CFConverter.ManagedPropertyListFromXMLData(bytes);
              }
            }
          }
        }
      }
      return dict;
    }

    #endregion
  }
}
