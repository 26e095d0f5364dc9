/*
 * Holds the settings of an enterprise VPN connection and converts them to and from nested
 * property-list dictionaries. PHBVPNEnterpriseContent owns the fields common to every vendor and
 * flattens them into one dictionary. Each vendor subclass wraps that dictionary under "VPN" beside
 * a "VendorConfig" dictionary that holds its own fields. Reading runs the other way: the base
 * constructor takes the "VPN" entry and removes it from the caller's dictionary, then the subclass
 * constructor reads and removes "VendorConfig", so the dictionary passed in is mutated. Setters
 * for RemoteAddress and VPNIdentifier keep InvalidPropertyNames listing whichever of those is
 * currently empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Com.Apple.DTConfigKit {
    /// <summary>
    /// Carries the VPN fields shared by all vendor types and produces the flat dictionary that
    /// subclasses store under "VPN".
    /// </summary>
    public class PHBVPNEnterpriseContent : PropertyNotificationBase {
        /// <summary>
        /// Keys of the flat VPN dictionary. kAuthenticationMethodKey and kRemoteAddressKey also
        /// serve as the property names passed to CheckPropertyChanged, and kRemoteAddressKey is the
        /// name stored in InvalidPropertyNames.
        /// </summary>
        public const string kAuthenticationNameKey = "AuthName";
        public const string kAuthenticationPasswordKey = "AuthPassword";
        public const string kAuthenticationPasswordEncryptionKey = "AuthPasswordEncryption";
        public const string kAuthenticationMethodKey = "AuthenticationMethod";
        public const string kCertificatePayloadUUIDKey = "PayloadCertificateUUID";
        public const string kRemoteAddressKey = "RemoteAddress";

        ObservableCollection<string> invalidPropertyNames;
        public ObservableCollection<string> InvalidPropertyNames {
            // Created on first access because the dictionary constructor never assigns the field.
            // Its RemoteAddress assignment still runs ValidateRemoteAddress, which reads this
            // list.
            get {
                if (invalidPropertyNames == null) {
                    invalidPropertyNames = new ObservableCollection<string>();
                }
                return invalidPropertyNames;
            }
        } 
        
        string authenticationName;
        public string AuthenticationName {
            get { 
                return authenticationName; 
            }
            set {
                CheckPropertyChanged("AuthenticationName", ref authenticationName, ref value); 
            }
        }
        
        string authenticationPassword;
        public string AuthenticationPassword {
            get {
                return authenticationPassword;
            }
            set {
                CheckPropertyChanged("AuthenticationPassword", ref authenticationPassword, ref value);
            }
        }

        string authenticationPasswordEncryption;
        public string AuthenticationPasswordEncryption {
            get {
                return authenticationPasswordEncryption;
            }
            set {
                CheckPropertyChanged("AuthenticationPasswordEncryption", ref authenticationPasswordEncryption, ref value);
            }
        }

        EnterpriseVPNAuthenticationType authenticationMethod;
        public EnterpriseVPNAuthenticationType AuthenticationMethod {
            get {
                return authenticationMethod;
            }
            set {
                this.CheckPropertyChanged(kAuthenticationMethodKey, ref authenticationMethod, ref value);
            }
        }

        Guid certificateUUID;
        public Guid CertificateUUID {
            get {
                return certificateUUID;
            }
            set {
                CheckPropertyChanged("CertificateUUID", ref certificateUUID, ref value);
            }
        }

        string remoteAddress;
        public string RemoteAddress {
            get {
                return remoteAddress;
            }
            set {
                // Validation only updates InvalidPropertyNames; the value is stored even when it
                // is empty.
                ValidateRemoteAddress(ref value);
                this.CheckPropertyChanged(kRemoteAddressKey, ref remoteAddress, ref value);
            }
        }

        bool enableVPNOnDemand;
        public bool EnableVPNOnDemand {
            get {
                return enableVPNOnDemand;
            }
            set {
                CheckPropertyChanged("EnableVPNOnDemand", ref enableVPNOnDemand, ref value);
            }
        }

        ObservableCollection<PHBVPNOnDemandDomain> vpnOnDemandDomains;
        public ObservableCollection<PHBVPNOnDemandDomain> VPNOnDemandDomains {
            get {
                return vpnOnDemandDomains;
            }
            set {
                CheckPropertyChanged("VPNOnDemandDomains", ref vpnOnDemandDomains, ref value);
            }
        }

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> commonVPNDictionary = new Dictionary<object, object>();

            // Null strings are omitted but empty strings are written, so a field read back with
            // the "" default comes out as an empty entry.
            if (this.AuthenticationName != null) {
                commonVPNDictionary.Add(kAuthenticationNameKey, this.AuthenticationName);
            }
            if (this.AuthenticationPassword != null) {
                commonVPNDictionary.Add(kAuthenticationPasswordKey, this.AuthenticationPassword);
            }
            if (this.AuthenticationPasswordEncryption != null) {
                commonVPNDictionary.Add(kAuthenticationPasswordEncryptionKey, this.AuthenticationPasswordEncryption);
            }
            // Only Certificate and Password are written, as their names. Any other method leaves
            // the key out.
            switch (AuthenticationMethod) {
                case EnterpriseVPNAuthenticationType.Certificate:
                    commonVPNDictionary.Add(kAuthenticationMethodKey, "Certificate");
                    break;
                case EnterpriseVPNAuthenticationType.Password:
                    commonVPNDictionary.Add(kAuthenticationMethodKey, "Password");
                    break;
                default:
                    // Unknown method
                    break;
            }
            // An empty Guid means no certificate and omits the key. Otherwise the hyphenated Guid
            // text is upper-cased, so hex digits a to f become A to F.
            if (!CertificateUUID.Equals(Guid.Empty)) {
                commonVPNDictionary.Add(kCertificatePayloadUUIDKey, this.CertificateUUID.ToString().ToUpper());
            }
            if (RemoteAddress != null) {
                commonVPNDictionary.Add(kRemoteAddressKey, this.RemoteAddress);
            }
            // Only the enabled state is written, as 1. A disabled setting omits the key, which the
            // reading constructor treats as 0.
            if (EnableVPNOnDemand) {
                commonVPNDictionary.Add("OnDemandEnabled", EnableVPNOnDemand ? 1 : 0);
            }

            IList<object> onDemandMatchDomainsAlways = new List<object>();
            IList<object> onDemandMatchDomainsNever = new List<object>();
            IList<object> onDemandMatchDomainsOnRetry = new List<object>();

            // Domains are split by condition into three lists, keeping their order within each
            // list. A domain with any other condition is dropped. VPNOnDemandDomains must be
            // non-null here; both constructors set it.
            foreach (PHBVPNOnDemandDomain dom in this.VPNOnDemandDomains) {
                if (dom.Condition == VPNOnDemandConditionType.VPNOnDemandConditionAlways) {
                    onDemandMatchDomainsAlways.Add(dom.Domain);
                } else if (dom.Condition == VPNOnDemandConditionType.VPNOnDemandConditionNever) {
                    onDemandMatchDomainsNever.Add(dom.Domain);
                } else if (dom.Condition == VPNOnDemandConditionType.VPNMatchDomainOnRetry) {
                    onDemandMatchDomainsOnRetry.Add(dom.Domain);
                }
            }
            // Empty lists are left out, so a configuration with no domains carries none of the
            // three keys.
            if (onDemandMatchDomainsAlways.Count > 0) {
                commonVPNDictionary.Add("OnDemandMatchDomainsAlways", onDemandMatchDomainsAlways);
            }
            if (onDemandMatchDomainsNever.Count > 0) {
                commonVPNDictionary.Add("OnDemandMatchDomainsNever", onDemandMatchDomainsNever);
            }
            if (onDemandMatchDomainsOnRetry.Count > 0) {
                commonVPNDictionary.Add("OnDemandMatchDomainsOnRetry", onDemandMatchDomainsOnRetry);
            }

            return commonVPNDictionary;
        }

        public PHBVPNEnterpriseContent() : base() {
            // Both collections are created before any setter runs, so that validation and
            // serialization have lists to work on.
            this.vpnOnDemandDomains = new ObservableCollection<PHBVPNOnDemandDomain>();
            this.invalidPropertyNames = new ObservableCollection<string>();

            // default values
            RemoteAddress = string.Empty;
        }

        /// <summary>
        /// Requires d to hold a "VPN" dictionary: the indexer throws when the key is missing, and
        /// the cast fails for any other type. The entry is removed from d, so subclass constructors
        /// and later readers see only the remaining keys.
        /// </summary>
        public PHBVPNEnterpriseContent(IDictionary<object, object> d) {
            IDictionary<object, object> vpnDict = (IDictionary<object, object>)d["VPN"];
            d.Remove("VPN");

            // Each string defaults to "" when missing, so after reading none of these is null, and
            // ToDictionary writes every one of them.
            AuthenticationName = PropertyNotificationBase.StringForKey(vpnDict, kAuthenticationNameKey, "");
            AuthenticationPassword = PropertyNotificationBase.StringForKey(vpnDict, kAuthenticationPasswordKey, "");
            AuthenticationPasswordEncryption = PropertyNotificationBase.StringForKey(vpnDict, kAuthenticationPasswordEncryptionKey, "");
            // A method string that is missing or unrecognized leaves AuthenticationMethod at its
            // default value.
            String authMethod = PropertyNotificationBase.StringForKey(vpnDict, kAuthenticationMethodKey, "");
            if (authMethod == "Certificate") {
                this.AuthenticationMethod = EnterpriseVPNAuthenticationType.Certificate;
            } else if (authMethod == "Password"){
                this.AuthenticationMethod = EnterpriseVPNAuthenticationType.Password;
            }
            RemoteAddress = PropertyNotificationBase.StringForKey(vpnDict, kRemoteAddressKey, "");
            // Any non-zero integer enables on-demand, not only 1.
            EnableVPNOnDemand = (PropertyNotificationBase.IntForKey(vpnDict, "OnDemandEnabled", 0) == 0) ? false : true;
            if (vpnDict.ContainsKey(kCertificatePayloadUUIDKey)) {
                // The stored value must be text the Guid constructor can parse; it throws
                // FormatException otherwise.
                this.CertificateUUID = new Guid(vpnDict[kCertificatePayloadUUIDKey].ToString());
            } else {
                this.CertificateUUID = Guid.Empty;
            }

            // Assigned to the field directly, bypassing the VPNOnDemandDomains setter.
            this.vpnOnDemandDomains = new ObservableCollection<PHBVPNOnDemandDomain>();

            // Each list rebuilds its domains with its own condition. An entry that is not a list
            // is ignored, while a list element that is not a string throws InvalidCastException.
            // Domains come back grouped as Always, then Never, then OnRetry, whatever order they
            // had before writing.
            if (vpnDict.ContainsKey("OnDemandMatchDomainsAlways")) {
                IList<object> alwaysAry = vpnDict["OnDemandMatchDomainsAlways"] as IList<object>;
                if (alwaysAry != null) {
                    foreach (String domain in alwaysAry) {
                        PHBVPNOnDemandDomain domainObj = new PHBVPNOnDemandDomain();
                        domainObj.Domain = domain;
                        domainObj.Condition = VPNOnDemandConditionType.VPNOnDemandConditionAlways;
                        this.vpnOnDemandDomains.Add(domainObj);
                    }
                }
            }
            if (vpnDict.ContainsKey("OnDemandMatchDomainsNever")) {
                IList<object> neverAry = vpnDict["OnDemandMatchDomainsNever"] as IList<object>;
                if (neverAry != null) {
                    foreach (String domain in neverAry) {
                        PHBVPNOnDemandDomain domainObj = new PHBVPNOnDemandDomain();
                        domainObj.Domain = domain;
                        domainObj.Condition = VPNOnDemandConditionType.VPNOnDemandConditionNever;
                        this.vpnOnDemandDomains.Add(domainObj);
                    }
                }
            }
            if (vpnDict.ContainsKey("OnDemandMatchDomainsOnRetry")) {
                IList<object> retryAry = vpnDict["OnDemandMatchDomainsOnRetry"] as IList<object>;
                if (retryAry != null) {
                    foreach (String domain in retryAry) {
                        PHBVPNOnDemandDomain domainObj = new PHBVPNOnDemandDomain();
                        domainObj.Domain = domain;
                        domainObj.Condition = VPNOnDemandConditionType.VPNMatchDomainOnRetry;
                        this.vpnOnDemandDomains.Add(domainObj);
                    }
                }
            }
        }
        
        // Used for error validation. Expects the remoteAddress to be passed as "value", the function will then validate it and return whether or not it is valid
        private bool ValidateRemoteAddress(ref string value) {
            // Same rule as the other validators: InvalidPropertyNames holds "RemoteAddress" at
            // most once, removed for a non-empty value and added for a null or empty one.
            bool valid = false;
            if (value != null && value.Length > 0) {
                this.InvalidPropertyNames.Remove(kRemoteAddressKey);
                valid = true;
            } else if (!this.InvalidPropertyNames.Contains(kRemoteAddressKey)) {
                InvalidPropertyNames.Add(kRemoteAddressKey);
            }
            return valid;
        }
    }

    /// <summary>
    /// Adds the group name, which is written into VendorConfig under kGroupKey.
    /// </summary>
    public class PHBVPNCiscoAnyConnectContent : PHBVPNEnterpriseContent {
        public const string kGroupKey = "Group";
        public const string subtype = "com.cisco.anyconnect.applevpn.plugin";
        string group;
        public string Group {
            get {
                return group;
            }
            set {
                CheckPropertyChanged(kGroupKey, ref group, ref value);
            }
        }

        /// <summary>
        /// Declared without override, so it hides the base method. A caller holding a
        /// PHBVPNEnterpriseContent reference gets the flat dictionary, and only a reference of the
        /// subclass type gets the wrapped form. The same holds for every vendor subclass here.
        /// </summary>
        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VPNConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            if (this.Group != null) {
                VPNConfig.Add(kGroupKey, this.Group);
            }

            // VendorConfig is added even when empty, so the output always has both keys.
            UserDefinedMetadata.Add("VendorConfig", VPNConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNCiscoAnyConnectContent() : base() {
        }

        public PHBVPNCiscoAnyConnectContent(IDictionary<object,object> d) : base(d) {
            // Runs after the base constructor has already consumed "VPN". A missing VendorConfig
            // leaves Group null, so it is omitted on output, while a VendorConfig without the key
            // gives an empty string.
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                Group = PropertyNotificationBase.StringForKey(vendorConfig, kGroupKey, "");
                d.Remove("VendorConfig");
            }
        }
    }

    // The only item not inherited from PHBVPNEnterpriseContent is realm and role
    public class PHBVPNJuniperSSLContent : PHBVPNEnterpriseContent {
        /// <summary>
        /// Keys inside VendorConfig for the realm and role values.
        /// </summary>
        public static string kRealmKey = "Realm";
        public static string kRoleKey = "Role";
        public const string subtype = "net.juniper.sslvpn";
        string realm;
        public string Realm {
            get {
                return realm;
            }
            set {
                CheckPropertyChanged("Realm", ref realm, ref value);
            }
        }

        string role;
        public string Role {
            get {
                return role;
            }
            set {
                CheckPropertyChanged("Role", ref role, ref value);
            }
        }

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();

            // A null realm or role is omitted, but an empty string read back from a dictionary is
            // still written.
            if (this.Realm != null) {
                VendorConfig.Add(kRealmKey, this.Realm);
            }
            if (this.Role != null) {
                VendorConfig.Add(kRoleKey, this.Role);
            }
            // Both dictionaries are always added, even when VendorConfig is empty.
            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNJuniperSSLContent() : base() {
        }

        public PHBVPNJuniperSSLContent(IDictionary<object, object> d) : base(d) {
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorDict = (IDictionary<object, object>)d["VendorConfig"];
                Realm = PropertyNotificationBase.StringForKey(vendorDict, kRealmKey, "");
                Role = PropertyNotificationBase.StringForKey(vendorDict, kRoleKey, "");
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// Has no vendor-specific fields; its VendorConfig is always written empty.
    /// </summary>
    public class PHBVPNF5SSLContent : PHBVPNEnterpriseContent {
        public const string subtype = "com.f5.F5-Edge-Client.vpnplugin";

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNF5SSLContent() : base() {
        }

        public PHBVPNF5SSLContent(IDictionary<object, object> d) : base(d) {
            // Any incoming VendorConfig is removed from d without its contents being read.
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// Adds one vendor field, the login group or domain, stored in VendorConfig under
    /// kLoginGroupOrDomainKey.
    /// </summary>
    public class PHBVPNSonicWALLSSLContent : PHBVPNEnterpriseContent {
        public static string kLoginGroupOrDomainKey = "LoginGroupOrDomain";
        public const string subtype = "com.sonicwall.SonicWALL-SSLVPN.vpnplugin";
        string logingroupordomain;
        public string LoginGroupOrDomain {
            get {
                return logingroupordomain;
            }
            set {
                CheckPropertyChanged("LoginGroupOrDomain", ref logingroupordomain, ref value);
            }
        }

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();

            if (this.LoginGroupOrDomain != null) {
                VendorConfig.Add(kLoginGroupOrDomainKey, this.LoginGroupOrDomain);
            }

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNSonicWALLSSLContent() : base() {
        }

        public PHBVPNSonicWALLSSLContent(IDictionary<object, object> d) : base(d) {
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                // A VendorConfig without the key yields an empty string. A missing VendorConfig
                // leaves the property null, so it is omitted on output.
                this.LoginGroupOrDomain = PropertyNotificationBase.StringForKey(vendorConfig, kLoginGroupOrDomainKey, "");
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// Like the F5 type, carries only the common fields with an empty VendorConfig.
    /// </summary>
    public class PHBVPNArubaSSLContent : PHBVPNEnterpriseContent {
        public const string subtype = "com.arubanetworks.aruba-via.vpnplugin";

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNArubaSSLContent() : base() {
        }

        public PHBVPNArubaSSLContent(IDictionary<object, object> d) : base(d) {
            // Any incoming VendorConfig is dropped from d unread.
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// Carries only the common fields; its VendorConfig is always written empty.
    /// </summary>
    public class PHBVPNCheckPointSSLContent : PHBVPNEnterpriseContent {
        public const string subtype = "com.checkpoint.CheckPoint-VPN.vpnplugin";

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNCheckPointSSLContent() : base() {
        }

        public PHBVPNCheckPointSSLContent(IDictionary<object, object> d) : base(d) {
            // Any incoming VendorConfig is dropped from d unread.
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// Carries only the common fields; its VendorConfig is always written empty.
    /// </summary>
    public class PHBVPNOpenVPNSSLContent : PHBVPNEnterpriseContent {
        public const string subtype = "net.openvpn.OpenVPN-Connect.vpnplugin";

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNOpenVPNSSLContent() : base() {
        }

        public PHBVPNOpenVPNSSLContent(IDictionary<object, object> d) : base(d) {
            // Any incoming VendorConfig is dropped from d unread.
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                d.Remove("VendorConfig");
            }
        }
    }

    /// <summary>
    /// A single editable key and value, used by PHBVPNCustomSSLContent as one free-form
    /// VendorConfig entry.
    /// </summary>
    public class PHBVPNCustomSSLProperty : PropertyNotificationBase {
        string _key;
        public string Key {
            get { return _key; }
            set { CheckPropertyChanged("Key", ref _key, ref value); }
        }
        string _value;
        public string Value {
            get { return _value; }
            set { CheckPropertyChanged("Value", ref _value, ref value); }
        }

        public PHBVPNCustomSSLProperty() {
            // Defaults to empty strings, which PHBVPNCustomSSLContent.ToDictionary skips, so a
            // blank new pair adds nothing to the output.
            Key = string.Empty;
            Value = string.Empty;
        }

        public PHBVPNCustomSSLProperty(string key, string value) {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Lets the user supply arbitrary VendorConfig pairs along with an identifier that must be
    /// non-empty to count as valid.
    /// </summary>
    public class PHBVPNCustomSSLContent : PHBVPNEnterpriseContent {
        string _vpnIdentifier;
        public string VPNIdentifier {
            get { return _vpnIdentifier; }
            set {
                // The identifier must be non-empty to leave InvalidPropertyNames; the value is
                // stored either way.
                validateVPNIdentifier(ref value);
                CheckPropertyChanged("VPNIdentifier", ref _vpnIdentifier, ref value);
            }
        }
        ObservableCollection<PHBVPNCustomSSLProperty> _properties;
        public ObservableCollection<PHBVPNCustomSSLProperty> Properties {
            get { return _properties; }
            set { CheckPropertyChanged("Properties", ref _properties, ref value); }
        }

        public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> UserDefinedMetadata = new Dictionary<object, object>();
            IDictionary<object, object> VendorConfig = new Dictionary<object, object>();
            IDictionary<object, object> CommonVPNDictionary = base.ToDictionary();

            // Only pairs whose key and value are both non-empty are copied. Assigning by indexer
            // means a repeated key keeps the later value, so the pairs ("Mode","a") then
            // ("Mode","b") give Mode = b.
            foreach (PHBVPNCustomSSLProperty prop in this.Properties) {
                if (prop.Key != null && !prop.Key.Equals(string.Empty) && prop.Value != null && !prop.Value.Equals(string.Empty)) {
                    VendorConfig[prop.Key] = prop.Value;
                }
            }

            UserDefinedMetadata.Add("VendorConfig", VendorConfig);
            UserDefinedMetadata.Add("VPN", CommonVPNDictionary);

            return UserDefinedMetadata;
        }

        public PHBVPNCustomSSLContent() : base() {
            // Starts with an empty identifier, so a new object begins listed as invalid under
            // "VPNIdentifier".
            VPNIdentifier = "";
            Properties = new ObservableCollection<PHBVPNCustomSSLProperty>();
        }

        public PHBVPNCustomSSLContent(IDictionary<object, object> d) : base(d) {
            // Properties is created before reading, so it exists even when d has no VendorConfig.
            this.Properties = new ObservableCollection<PHBVPNCustomSSLProperty>();
            if (d.ContainsKey("VendorConfig")) {
                IDictionary<object, object> vendorConfig = (IDictionary<object, object>)d["VendorConfig"];
                foreach (KeyValuePair<object, object> keyVal in vendorConfig) {
                    // The as casts turn a non-string key or value into null instead of throwing.
                    // Such pairs are kept here but skipped by ToDictionary.
                    PHBVPNCustomSSLProperty sslProp = new PHBVPNCustomSSLProperty(keyVal.Key as string, keyVal.Value as string);
                    Properties.Add(sslProp);
                }
                d.Remove("VendorConfig");
            }
            // The identifier comes from "VPNSubtype" in the outer dictionary, beside VPN and
            // VendorConfig. When that key is absent, the null default marks the property invalid.
            VPNIdentifier = PropertyNotificationBase.StringForKey(d, "VPNSubtype", null);
        }

        private bool validateVPNIdentifier(ref string value) {
            // Same membership rule as ValidateRemoteAddress, applied to the name "VPNIdentifier".
            bool valid = false;
            if (value != null && value.Length > 0) {
                InvalidPropertyNames.Remove("VPNIdentifier");
                valid = true;
            } else if (!InvalidPropertyNames.Contains("VPNIdentifier")) {
                InvalidPropertyNames.Add("VPNIdentifier");
            }
            return valid;
        }
    }
}
