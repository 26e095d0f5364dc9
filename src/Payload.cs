/*
 * Adds common payload metadata on top of PHBData's UUID handling: display name, description,
 * organization, version and identifier. Setters of the required fields run a validator that adds
 * or removes the property's name in InvalidPropertyNames, an observable list of the fields that
 * are currently invalid; the values are stored either way. ToDictionary writes the metadata and
 * takes the organization, and an identifier when its own is empty, from an attached
 * ConfigurationProfile. Subclasses extend ToDictionary and the initializer, and may override the
 * add and remove hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NLog;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Com.Apple.CoreFoundation;

namespace Com.Apple.DTConfigKit {
  public class Payload : PHBData, ICloneable {
    /// <summary>
    /// Property-list key names shared by this class and its subclasses.
    /// </summary>
    public const string kPayloadContent = "PayloadContent";
    public const string kEncryptedPayloadContent = "EncryptedPayloadContent";
    public const string kPayloadType = "PayloadType";
    public const string kPayloadTypeConfiguration = "Configuration";
    public const string kPayloadIdentifier = "PayloadIdentifier";
    public const string kPayloadDisplayName = "PayloadDisplayName";
    public const string kPayloadOrganization = "PayloadOrganization";
    public const string kPayloadDescription = "PayloadDescription";
    public const string kPayloadQuestionReferenceText = "PayloadQuestionReferenceText";

    public const string kPayloadVersion = "PayloadVersion";
    public const string kPayloadSecurity = "PayloadSecurityType";

    public const string kPayloadCertificateUUID = "PayloadCertificateUUID";
    public const string kPayloadCertificateIdentityUUID = "PayloadCertificateIdentityUUID";
    public const string kPayloadCertificateIntermediateUUID = "PayloadCertificateIntermediateUUID";
    public const string kPayloadCertificateAnchorUUID = "PayloadCertificateAnchorUUID";

    #region Fields
    private ObservableCollection<String> invalidPropertyNames;
    private string identifier;
    private int versionNumber;
    private string displayName;
    private string displayDescription;
    private string organization;
    private ConfigurationProfile configurationProfile;
    #endregion

    #region Methods
    public Payload() {
      // PHBData() has already assigned a new UUID. These empty defaults leave DisplayName,
      // DisplayDescription and Identifier listed as invalid, while version 1 is valid.
      var plist = new Dictionary<object, object>();
      plist.Add(kPayloadDisplayName, "");
      plist.Add(kPayloadDescription, "");
      plist.Add(kPayloadOrganization, "");
      plist.Add(kPayloadVersion, "1");
      plist.Add(kPayloadIdentifier, "");
      InitializeWithDictionary(plist);
    }

    /// <summary>
    /// Only the UUID is read here; the caller must follow with InitializeWithDictionary to load the
    /// metadata, as Clone does.
    /// </summary>
    public Payload(IDictionary<object, object> d) : base(d) { }

    protected void InitializeWithDictionary(IDictionary<object, object> d) {
      this.DisplayName = StringForKey(d, kPayloadDisplayName, "");
      this.DisplayDescription = StringForKey(d, kPayloadDescription, "");
      this.Organization = StringForKey(d, kPayloadOrganization, "");
      // The version is read as text and then parsed, so both the integer written by ToDictionary
      // and a string such as "2" load; non-numeric text throws FormatException.
      this.VersionNumber = int.Parse(StringForKey(d, kPayloadVersion, "1"));
      this.Identifier = StringForKey(d, kPayloadIdentifier, "");
    }

    public override IDictionary<object, object> ToDictionary() {
      IDictionary<object, object> d = base.ToDictionary();

      d.Add(kPayloadDisplayName, this.DisplayName);
      d.Add(kPayloadDescription, this.DisplayDescription);
      // An attached profile's organization takes precedence over this payload's own.
      if(this.ConfigurationProfile != null) {
        d.Add(kPayloadOrganization, ConfigurationProfile.Organization);
      } else {
        d.Add(kPayloadOrganization, this.Organization);
      }
      d.Add(kPayloadVersion, this.VersionNumber);
      // The key is left out when neither this payload nor its profile has a non-empty identifier.
      if(this.Identifier != null && this.Identifier.Length > 0) {
        d.Add(kPayloadIdentifier, this.Identifier);
      } else if(this.ConfigurationProfile != null &&
          this.ConfigurationProfile.Identifier != null &&
          this.ConfigurationProfile.Identifier.Length > 0) {
        d.Add(kPayloadIdentifier, this.ConfigurationProfile.Identifier);
      }
      return d;
    }

    private bool validateIdentifier(ref string value) {
      bool result = false;
      // Each validator adds the property name at most once while the value is invalid and removes
      // it once the value is valid; the setters ignore the result.
      if(value != null && value.Length > 0) {
        InvalidPropertyNames.Remove("Identifier");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("Identifier")) {
          InvalidPropertyNames.Add("Identifier");
        }
      }
      return result;
    }

    private bool validateVersionNumber(ref int value) {
      bool result = false;
      // Zero and negative versions are flagged.
      if(value > 0) {
        InvalidPropertyNames.Remove("VersionNumber");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("VersionNumber")) {
          InvalidPropertyNames.Add("VersionNumber");
        }
      }
      return result;
    }

    private bool validateDisplayName(ref string value) {
      bool result = false;
      if(value != null && value.Length > 0) {
        InvalidPropertyNames.Remove("DisplayName");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("DisplayName")) {
          InvalidPropertyNames.Add("DisplayName");
        }
      }
      return result;
    }

    private bool validateDisplayDescription(ref string value) {
      bool result = false;
      if(value != null && value.Length > 0) {
        InvalidPropertyNames.Remove("DisplayDescription");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("DisplayDescription")) {
          InvalidPropertyNames.Add("DisplayDescription");
        }
      }
      return result;
    }

    #endregion

    #region Properties
    public ObservableCollection<String> InvalidPropertyNames {
      get {
        // Created on first access, so it exists whenever a validator first runs.
        if(invalidPropertyNames == null) {
          invalidPropertyNames = new ObservableCollection<string>();
        }
        return invalidPropertyNames;
      }
    }

    public string Identifier {
      get {
        return identifier;
      }
      set {
        validateIdentifier(ref value);
        CheckPropertyChanged("Identifier", ref identifier, ref value);
      }
    }

    public int VersionNumber {
      get {
        return versionNumber;
      }
      set {
        validateVersionNumber(ref value);
        CheckPropertyChanged("VersionNumber", ref versionNumber, ref value);
      }
    }

    public string SuggestedFileName {
      get {
        // Every character that is invalid in a file name on this platform is replaced by '_'; for
        // example "A/B" becomes "A_B".
        char[] invalidFileNameChars = System.IO.Path.GetInvalidFileNameChars();
        string invalidFileNamesRemoved = this.DisplayName;
        char replacement = '_';
        foreach(char ch in invalidFileNameChars) {
          invalidFileNamesRemoved = invalidFileNamesRemoved.Replace(ch, replacement);
        }
        return invalidFileNamesRemoved;
      }
    }

    public string DisplayName {
      get {
        return displayName;
      }
      set {
        validateDisplayName(ref value);
        CheckPropertyChanged("DisplayName", ref displayName, ref value);
      }
    }

    public string DisplayDescription {
      get {
        return displayDescription;
      }
      set {
        validateDisplayDescription(ref value);
        CheckPropertyChanged("DisplayDescription", ref displayDescription, ref value);
      }
    }

    public string Organization {
      get {
        return organization;
      }
      set {
        // Organization has no validator, so an empty value is never flagged.
        CheckPropertyChanged("Organization", ref organization, ref value);
      }
    }

    public virtual string IdentifierSuffix {
      get { return ""; }
    }

    public ConfigurationProfile ConfigurationProfile {
      get {
        return configurationProfile;
      }
      set {
        CheckPropertyChanged("ConfigurationProfile", ref configurationProfile, ref value);
      }
    }

    #endregion
    #region Overides - Methods
    public override String ToString() {
      return base.ToString() +
          "\n\tIdentifier: " + this.Identifier +
          "\n\tVersionNumber: " + this.VersionNumber.ToString() +
          "\n\tOrganization: " + this.Organization +
          "\n\tDisplay Name: " + this.DisplayName +
          "\n\tDisplay Description: " + this.DisplayDescription;
    }
    #endregion
    #region Rules
    /// <summary>
    /// Empty hooks for a payload that is about to be added or removed; subclasses override only the
    /// ones they need.
    /// </summary>
    public virtual void willAddPayload(Payload addedPayload) { }
    public virtual void willRemovePayload(Payload removedPayload) { }
    #endregion

    #region ICloneable Members

    public virtual object Clone() {
      // The copy is built from ToDictionary, so the clone keeps this UUID. It is always a plain
      // Payload, and keys that the base does not read stay in the dictionary unused. The profile
      // link is not copied, but an organization or identifier taken from it is.
      IDictionary<object, object> d = this.ToDictionary();
      Payload clone = new Payload(d);
      clone.InitializeWithDictionary(d);
      return clone;
    }

    #endregion
  }
}
