/*
 * Holds the settings of a device-management payload and converts them to and from a property-list
 * dictionary. The settings are an identity certificate reference, a topic, server and check-in
 * URLs, three flags and a bit set of access rights. InitializeWithDictionary consumes keys from
 * the input and routes each value through its property setter. Most setters first run a validator
 * that records or clears the property's name in the inherited InvalidPropertyNames list, then
 * store the value and raise change events. The Can... properties are views onto single bits of
 * AccessRights, and Equals compares two payloads by the XML text of their ToDictionary output.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Com.Apple.CoreFoundation;

namespace Com.Apple.DTConfigKit {
  public class MobileDeviceManagementPayload : Payload {
    /// <summary>
    /// Embedded resource that the parameterless constructor loads its starting values from;
    /// GetResourcePlistNamed matches this name exactly and returns null when no resource has it.
    /// </summary>
    private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBMobileDeviceManagementContentTemplate.plist";

    /// <summary>
    /// Written under the PayloadType key by ToDictionary.
    /// </summary>
    public static string kMobileDeviceManagementPayloadType = "com.apple.mdm";
    /// <summary>
    /// The same key strings are read in InitializeWithDictionary and written in ToDictionary, so
    /// changing one changes both the accepted input and the produced output.
    /// </summary>
    private static string kMCMDMIdentityCertificateUUIDKey = "IdentityCertificateUUID";
    private static string kMCMDMTopicKey = "Topic";
    private static string kMCMDMServerURLKey = "ServerURL";
    private static string kMCMDMCheckInURLKey = "CheckInURL";
    private static string kMCMDMUseDevelopmentAPNSKey = "UseDevelopmentAPNS";
    private static string kMCMDMSignMessagesKey = "SignMessage";
    private static string kMCMDMAccessRightsKey = "AccessRights";
    private static string kMCMDMCheckOutWhenRemovedKey = "CheckOutWhenRemoved";
    /// <summary>
    /// Backing fields are assigned through their properties, so validation and change events run on
    /// every write.
    /// </summary>
    private Guid _identityCertificateUUID;
    private string _topic;
    private string _serverURL;
    private string _checkInURL;
    private bool _useDevelopmentAPNS;
    private bool _signMessages;
    /// <summary>
    /// Single store for every access right; the Can... properties below keep no fields of their own
    /// and read or write bits of this value.
    /// </summary>
    private MobileDeviceManagementAccessRight _accessRights;
    private bool _checkOutWhenRemoved;

    public bool CanManageApps {
      get {
        // True when every bit of the flag is set in AccessRights; each Can... getter below follows
        // this pattern.
        return (this.AccessRights & MobileDeviceManagementAccessRight.MANAGE_APPS) == MobileDeviceManagementAccessRight.MANAGE_APPS;
      }
      set {
        if(value) {
          // Writing through the AccessRights property rather than the field runs validation and
          // re-announces every Can... property; the event after the if repeats this property's
          // name.
          this.AccessRights |= MobileDeviceManagementAccessRight.MANAGE_APPS;
        } else {
          // AND with the complement clears only this flag: if rights hold bits 2 and 4 and the
          // flag is bit 2, only bit 4 remains.
          this.AccessRights &= ~MobileDeviceManagementAccessRight.MANAGE_APPS;
        }
        FirePropertyChanged("CanManageApps");
      }
    }

    public bool CanApplySettings {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.APPLY_SETTINGS) == MobileDeviceManagementAccessRight.APPLY_SETTINGS;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.APPLY_SETTINGS;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.APPLY_SETTINGS;
        }
        FirePropertyChanged("CanApplySettings");
      }
    }


    public bool CanQueryDeviceRestrictions {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.QUERY_DEVICE_RESTRICTIONS) == MobileDeviceManagementAccessRight.QUERY_DEVICE_RESTRICTIONS;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.QUERY_DEVICE_RESTRICTIONS;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.QUERY_DEVICE_RESTRICTIONS;
        }
        FirePropertyChanged("CanQueryDeviceRestrictions");
      }
    }

    public bool CanQueryDeviceSecurity {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.QUERY_DEVICE_SECURITY) == MobileDeviceManagementAccessRight.QUERY_DEVICE_SECURITY;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.QUERY_DEVICE_SECURITY;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.QUERY_DEVICE_SECURITY;
        }
        FirePropertyChanged("CanQueryDeviceSecurity");
      }
    }

    #region User Privileges
    public bool CanInspectConfigurationProfiles {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.INSPECT_CONFIGURATION_PROFILES) == MobileDeviceManagementAccessRight.INSPECT_CONFIGURATION_PROFILES;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.INSPECT_CONFIGURATION_PROFILES;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.INSPECT_CONFIGURATION_PROFILES;
          // value is false on this branch, so clearing inspect also clears manage, keeping the
          // rule that managing configuration profiles implies inspecting them. The manage setter
          // with false only clears its own bit, so the two setters do not call each other in a
          // loop.
          this.CanManageConfigurationProfiles = value;
        }
        FirePropertyChanged("CanInspectConfigurationProfiles");
      }
    }

    public bool CanInspectProvisioningProfiles {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.INSPECT_PROVISIONING_PROFILES) == MobileDeviceManagementAccessRight.INSPECT_PROVISIONING_PROFILES;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.INSPECT_PROVISIONING_PROFILES;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.INSPECT_PROVISIONING_PROFILES;
          // Same coupling as for configuration profiles: losing the inspect right also removes the
          // manage right.
          this.CanManageProvisioningProfiles = value;
        }
        FirePropertyChanged("CanInspectProvisioningProfiles");
      }
    }

    public bool CanInspectApplications {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.INSPECT_APPLICATIONS) == MobileDeviceManagementAccessRight.INSPECT_APPLICATIONS;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.INSPECT_APPLICATIONS;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.INSPECT_APPLICATIONS;
        }
        FirePropertyChanged("CanInspectApplications");
      }
    }

    public bool CanQueryDeviceInfo {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.QUERY_DEVICE_INFO) == MobileDeviceManagementAccessRight.QUERY_DEVICE_INFO;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.QUERY_DEVICE_INFO;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.QUERY_DEVICE_INFO;
        }
        FirePropertyChanged("CanQueryDeviceInfo");
      }
    }

    public bool CanQueryDeviceNetwork {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.QUERY_DEVICE_NETWORK) == MobileDeviceManagementAccessRight.QUERY_DEVICE_NETWORK;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.QUERY_DEVICE_NETWORK;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.QUERY_DEVICE_NETWORK;
        }
        FirePropertyChanged("CanQueryDeviceNetwork");
      }
    }

    public bool CanManageConfigurationProfiles {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.MANAGE_CONFIGURATION_PROFILES) == MobileDeviceManagementAccessRight.MANAGE_CONFIGURATION_PROFILES;
      }
      set {
        if(value) {
          // Inspect is turned on first so manage never stands without it; inspect's setter with
          // true only sets its bit and does not call back here. Example: from no rights, setting
          // this true leaves both the inspect and the manage bit set, and each of the two writes
          // re-announces every Can... property.
          this.CanInspectConfigurationProfiles = true;
          this.AccessRights |= MobileDeviceManagementAccessRight.MANAGE_CONFIGURATION_PROFILES;
          FirePropertyChanged("CanInspectConfigurationProfiles");
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.MANAGE_CONFIGURATION_PROFILES;
        }
        FirePropertyChanged("CanManageConfigurationProfiles");
      }
    }

    public bool CanManageProvisioningProfiles {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.MANAGE_PROVISIONING_PROFILES) == MobileDeviceManagementAccessRight.MANAGE_PROVISIONING_PROFILES;
      }
      set {
        if(value) {
          // Same ordering as for configuration profiles: the inspect right is granted before the
          // manage right.
          this.CanInspectProvisioningProfiles = true;
          this.AccessRights |= MobileDeviceManagementAccessRight.MANAGE_PROVISIONING_PROFILES;
          FirePropertyChanged("CanInspectProvisioningProfiles");
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.MANAGE_PROVISIONING_PROFILES;
        }
        FirePropertyChanged("CanManageProvisioningProfiles");
      }
    }

    public bool CanChangePassword {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.CHANGE_PASSWORD) == MobileDeviceManagementAccessRight.CHANGE_PASSWORD;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.CHANGE_PASSWORD;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.CHANGE_PASSWORD;
        }
        FirePropertyChanged("CanChangePassword");
      }
    }

    public bool CanEraseDevice {
      get {
        return (this.AccessRights & MobileDeviceManagementAccessRight.ERASE_DEVICE) == MobileDeviceManagementAccessRight.ERASE_DEVICE;
      }
      set {
        if(value) {
          this.AccessRights |= MobileDeviceManagementAccessRight.ERASE_DEVICE;
        } else {
          this.AccessRights &= ~MobileDeviceManagementAccessRight.ERASE_DEVICE;
        }
        FirePropertyChanged("CanEraseDevice");
      }
    }

    #endregion

    #region Validators
    private bool validateServerURL(ref string value) {
      bool result = false;
      if(value != null && value.Length > 0 && value.StartsWith("https://", true, null)) {
        InvalidPropertyNames.Remove("ServerURL");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("ServerURL")) {
          InvalidPropertyNames.Add("ServerURL");
        }
      }
      return result;
    }

    private bool validateCheckInURL(ref string value) {
      bool result = false;
      // Unlike ServerURL, a null or empty check-in URL counts as valid, matching ToDictionary,
      // which leaves the key out when it is empty. Only a non-empty value without the https prefix
      // is flagged.
      if(value == null || value.Length == 0 || value.StartsWith("https://", true, null)) {
        InvalidPropertyNames.Remove("CheckInURL");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("CheckInURL")) {
          InvalidPropertyNames.Add("CheckInURL");
        }
      }
      return result;
    }

    private bool validateTopic(ref string value) {
      bool result = false;
      // Any non-empty text is accepted; no format is checked.
      if(value != null && value.Length > 0) {
        InvalidPropertyNames.Remove("Topic");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("Topic")) {
          InvalidPropertyNames.Add("Topic");
        }
      }
      return result;
    }

    private bool validateIdentityCertificateUUID(ref Guid value) {
      bool result = false;
      // willRemovePayload also sets Guid.Empty, so removing the referenced payload flags this
      // property in the same way a missing key does.
      if(value != Guid.Empty) {
        InvalidPropertyNames.Remove("IdentityCertificateUUID");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("IdentityCertificateUUID")) {
          InvalidPropertyNames.Add("IdentityCertificateUUID");
        }
      }
      return result;
    }

    private bool validateAccessRights(ref MobileDeviceManagementAccessRight value) {
      bool result = false;
      // A value holding no bits compares as 0 and is flagged, so clearing the last Can... flag
      // marks AccessRights invalid while the empty set is still stored.
      if(value > 0) {
        InvalidPropertyNames.Remove("AccessRights");
        result = true;
      } else {
        if(!InvalidPropertyNames.Contains("AccessRights")) {
          InvalidPropertyNames.Add("AccessRights");
        }
      }
      return result;
    }
    #endregion

    #region Properties
    public Guid IdentityCertificateUUID {
      get {
        return this._identityCertificateUUID;
      }
      set {
        // Validation runs before the change check, so the invalid list is updated even when the
        // new value equals the stored one; the change event fires only on a real change.
        validateIdentityCertificateUUID(ref value);
        CheckPropertyChanged("IdentityCertificateUUID", ref this._identityCertificateUUID, ref value);
      }
    }

    public string Topic {
      get {
        return _topic;
      }
      set {
        validateTopic(ref value);
        CheckPropertyChanged("Topic", ref _topic, ref value);
      }
    }

    public string ServerURL {
      get {
        return _serverURL;
      }
      set {
        validateServerURL(ref value);
        CheckPropertyChanged("ServerURL", ref _serverURL, ref value);
      }
    }

    public string CheckInURL {
      get {
        return _checkInURL;
      }
      set {
        validateCheckInURL(ref value);
        CheckPropertyChanged("CheckInURL", ref _checkInURL, ref value);
      }
    }

    public bool UseDevelopmentAPNS {
      get {
        return this._useDevelopmentAPNS;
      }
      set {
        // The flags have no validator; any bool is accepted and only a real change raises an
        // event.
        CheckPropertyChanged("UseDevelopmentAPNS", ref _useDevelopmentAPNS, ref value);
      }
    }

    public bool SignMessages {
      get {
        return this._signMessages;
      }
      set {
        CheckPropertyChanged("SignMessages", ref _signMessages, ref value);
      }
    }

    public MobileDeviceManagementAccessRight AccessRights {
      get {
        return this._accessRights;
      }
      set {
        validateAccessRights(ref value);
        // The AccessRights event itself fires only on a real change.
        CheckPropertyChanged("AccessRights", ref _accessRights, ref value);
        // Every Can... property is announced after each write, changed or not, because each one is
        // derived from these bits; a new Can... property needs its name added to this list.
        FirePropertyChanged("CanInspectConfigurationProfiles");
        FirePropertyChanged("CanInspectProvisioningProfiles");
        FirePropertyChanged("CanInspectApplications");
        FirePropertyChanged("CanManageConfigurationProfiles");
        FirePropertyChanged("CanManageProvisioningProfiles");
        FirePropertyChanged("CanQueryDeviceInfo");
        FirePropertyChanged("CanQueryDeviceNetwork");
        FirePropertyChanged("CanEraseDevice");
        FirePropertyChanged("CanChangePassword");
        FirePropertyChanged("CanQueryDeviceRestrictions");
        FirePropertyChanged("CanQueryDeviceSecurity");
        FirePropertyChanged("CanApplySettings");
        FirePropertyChanged("CanManageApps");
      }
    }

    public bool CheckOutWhenRemoved {
      get {
        return this._checkOutWhenRemoved;
      }
      set {
        CheckPropertyChanged("CheckOutWhenRemoved", ref _checkOutWhenRemoved, ref value);
      }
    }

    public override string IdentifierSuffix {
      get { return "mdm"; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Payload() runs first and fills the base fields from its own empty defaults. The template is
    /// applied afterwards, so its values, including base fields read through
    /// base.InitializeWithDictionary, replace those defaults.
    /// </summary>
    public MobileDeviceManagementPayload() {
      IDictionary<object, object> plist = GetResourcePlistNamed(TemplatePlistName);
      InitializeWithDictionary(plist);
    }

    /// <summary>
    /// base(d) reads and removes PayloadUUID. InitializeWithDictionary then consumes the base and
    /// device-management keys, so the caller's dictionary ends up holding only the keys that no
    /// reader took.
    /// </summary>
    public MobileDeviceManagementPayload(IDictionary<object, object> d) : base(d) {
      InitializeWithDictionary(d);
    }

    /// <summary>
    /// This method hides the base method rather than overriding it, so a call through a Payload
    /// reference runs only the base version. Base fields are read first. Each reader removes its
    /// key after reading it.
    /// </summary>
    public void InitializeWithDictionary(IDictionary<object, object> d) {
      base.InitializeWithDictionary(d);
      // A missing certificate UUID sets Guid.Empty, which the validator lists as invalid.
      string identityCertificateUUID = StringForKey(d, kMCMDMIdentityCertificateUUIDKey, "").ToUpper();
      if(identityCertificateUUID.Length > 0) {
        // new Guid accepts the text in either case; a malformed string throws FormatException
        // here.
        this.IdentityCertificateUUID = new Guid(identityCertificateUUID);
      } else {
        this.IdentityCertificateUUID = Guid.Empty;
      }
      this.Topic = StringForKey(d, kMCMDMTopicKey, "");
      this.ServerURL = StringForKey(d, kMCMDMServerURLKey, "");
      this.CheckInURL = StringForKey(d, kMCMDMCheckInURLKey, "");
      this.UseDevelopmentAPNS = BooleanForKey(d, kMCMDMUseDevelopmentAPNSKey, false);
      this.SignMessages = BooleanForKey(d, kMCMDMSignMessagesKey, false);
      // The stored integer is cast without a range check, so any int is accepted. A missing key
      // gives 0, which means no rights and flags AccessRights.
      this.AccessRights = (MobileDeviceManagementAccessRight)IntForKey(d, kMCMDMAccessRightsKey, 0);
      this.CheckOutWhenRemoved = BooleanForKey(d, kMCMDMCheckOutWhenRemovedKey, false);
    }

    public override IDictionary<object, object> ToDictionary() {
      // The base dictionary already holds the UUID and the metadata keys. Dictionary.Add throws on
      // a key that is already present, so the description is removed before the fixed text is
      // added. The display name is dropped from the output entirely.
      IDictionary<Object, Object> d = base.ToDictionary();
      if(d.ContainsKey(Payload.kPayloadDescription)) d.Remove(Payload.kPayloadDescription);
      d.Add(kPayloadDescription, "Configures MobileDeviceManagement.");
      if(d.ContainsKey(Payload.kPayloadDisplayName)) d.Remove(Payload.kPayloadDisplayName);
      // PayloadType is added here because the base dictionary does not contain it.
      d.Add(kPayloadType, kMobileDeviceManagementPayloadType);

      // An unset (Guid.Empty) certificate UUID is left out.
      if(IdentityCertificateUUID != Guid.Empty) {
        d.Add(kMCMDMIdentityCertificateUUIDKey, IdentityCertificateUUID.ToString().ToUpper());
      }
      // InitializeWithDictionary defaults these strings to empty, so Length is read without a null
      // check. Empty values are omitted: a Topic of "" produces no Topic key.
      if(this.Topic.Length > 0) {
        d.Add(kMCMDMTopicKey, this.Topic);
      }
      if(this.ServerURL.Length > 0) {
        d.Add(kMCMDMServerURLKey, this.ServerURL);
      }
      if(this.CheckInURL.Length > 0) {
        d.Add(kMCMDMCheckInURLKey, this.CheckInURL);
      }
      // The flags and the rights are always written, the rights as their integer value, so a round
      // trip through InitializeWithDictionary restores them.
      d.Add(kMCMDMUseDevelopmentAPNSKey, this.UseDevelopmentAPNS);
      d.Add(kMCMDMSignMessagesKey, this.SignMessages);
      d.Add(kMCMDMAccessRightsKey, (int)this.AccessRights);
      d.Add(kMCMDMCheckOutWhenRemovedKey, this.CheckOutWhenRemoved);

      return d;
    }

    #endregion

    #region Overrides - Methods
    public override void willRemovePayload(Payload removedPayload) {
      if(removedPayload != null) {
        // Only the removal of the payload whose UUID this one holds clears the link. Going through
        // the property records IdentityCertificateUUID as invalid and raises its change event.
        if(removedPayload.UUID.Equals(IdentityCertificateUUID)) {
          IdentityCertificateUUID = Guid.Empty;
        }
      }
    }

    public override bool Equals(object obj) {
      // Both dictionaries include the PayloadUUID written by the base, so copies with different
      // UUIDs are unequal. Each call serializes both objects.
      IDictionary<Object, Object> thisDict = this.ToDictionary();
      string thisStr = CFConverter.XMLStringFromManagedPropertyList(thisDict);
      MobileDeviceManagementPayload p = obj as MobileDeviceManagementPayload;
      if(p != null) {
        IDictionary<Object, Object> otherDict = p.ToDictionary();
        string otherStr = CFConverter.XMLStringFromManagedPropertyList(otherDict);
        return thisStr.Equals(otherStr);
      }
      // Null or any object of another type is never equal.
      return false;
    }

    #endregion
  }
}
