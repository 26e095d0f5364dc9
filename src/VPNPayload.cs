/*
 * Models the VPN payload of a configuration profile: it loads its state from a property-list
 * dictionary (either a bundled template or a supplied one) and writes it back with ToDictionary.
 * InitializeWithDictionary reads the name, the primary-override flag and the type string, then
 * picks a VPNType and, for plugin subtypes, a matching vendor content object. It then pulls the
 * EAP, IPSec, PPP and proxy sub-dictionaries out of the input. Every content object's change
 * events feed two handlers that mark the owning profile dirty. ToDictionary reverses the mapping
 * and throws when L2TP or PPTP lack required content; Equals compares two payloads by their
 * serialized XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Apple.DTConfigKit
{
    /// <summary>
    /// VPN Payload Content Management
    /// </summary>
    public class VPNPayload : Payload
    {
        /// <summary>
        /// Resource name of the embedded template plist that the parameterless constructor loads
        /// its default values from.
        /// </summary>
        public static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBVPNContentTemplate.plist";

        /// <summary>
        /// Key of the proxy sub-dictionary, shared by the read in InitializeWithDictionary and the
        /// write in ToDictionary so both use the same entry.
        /// </summary>
        private string kSCEntNetProxies = "Proxies";
        /// <summary>
        /// Key under which each vendor content's own ToDictionary output holds its vendor settings;
        /// ToDictionary copies that entry to the top level of the payload.
        /// </summary>
        private string kVendorConfigKey = "VendorConfig";

        #region Constructor
        /// <summary>
        /// VPN Payload Constructor
        /// </summary>
        public VPNPayload()
        {
            // The template takes the same InitializeWithDictionary path as a loaded payload, so
            // defaults and loaded values go through one mapping.
            IDictionary<object, object> resourceDict = this.GetResourcePlistNamed(TemplatePlistName);
            this.InitializeWithDictionary(resourceDict);
            // Set after initialization so it overrides any name from the template; through the
            // property setter it also updates DisplayName.
            VPNConnectionName = StringResources.VPNDefaultName;
        }
        public VPNPayload(IDictionary<object, object> dict) : base(dict) 
        {
            // Runs after the base constructor has received the same dictionary.
            // InitializeWithDictionary removes the IPv4, EAP, IPSec, PPP and Proxies entries, so
            // constructing a payload changes the caller's dictionary.
            this.InitializeWithDictionary(dict);
        }

        protected void InitializeWithDictionary(IDictionary<object, object> dict)
        {
            // The base class reads its own entries first, before this method removes any keys from
            // dict.
            base.InitializeWithDictionary(dict);
            this.VPNConnectionName = this.StringForKey(dict, "UserDefinedName", "");
            // Reset before the IPv4 check so that a dictionary without an IPv4 entry leaves the
            // flag false.
            this.NetOverridePrimary = false;
            this.VPNSubtype = this.StringForKey(dict, "VPNSubtype", "");

            IDictionary<object, object> ipv4Dict;
            if (dict.ContainsKey("IPv4"))
            {
                ipv4Dict = dict["IPv4"] as IDictionary<object, object>;
                // Only an integer 1 maps to true. A value of 0 or 2, or a missing key (which falls
                // back to the passed default 0), gives false; for example {OverridePrimary: 1}
                // gives true.
                this.NetOverridePrimary = this.IntForKey(ipv4Dict, "OverridePrimary", 0) == 1 ? true : false;
                // Removed before any vendor content constructor below receives dict, so those
                // constructors never see the IPv4 entry.
                dict.Remove("IPv4");
            }
            
            // L2TP is passed as the default, so a dictionary with no VPNType key is treated as
            // L2TP.
            string vpnType = this.StringForKey(dict, "VPNType", "L2TP");

            // Reads "VPNSubType" with a capital T and replaces the value read earlier under
            // "VPNSubtype". The subtype comparisons below therefore see this key's value, or an
            // empty string when it is absent.
            this.VPNSubtype = this.StringForKey(dict, "VPNSubType", string.Empty);

            // Maps the type string to the enum with exact, case-sensitive matches: "IPSec" gives
            // VPNTypeCiscoType, "L2TP" and "PPTP" give their own types, and "VPN" is split further
            // by subtype.
            if (vpnType == "IPSec")
            {
                // Assigning VPNType runs the setter, which creates fresh EAP and PPP content; the
                // reads further down then replace them with contents built from dict.
                this.VPNType = VPNType.VPNTypeCiscoType;
            } else if (vpnType == "L2TP")
            {
                this.VPNType = VPNType.VPNTypeL2TPType;
            } else if (vpnType == "PPTP") {
                this.VPNType = VPNType.VPNTypePPTPType;
            } else if (vpnType == "VPN") {
                // Each recognized plugin subtype gets its own content object built from the
                // remaining dictionary, which still holds the EAP, IPSec, PPP and Proxies entries
                // at this point. The VPNType assignment just before makes the setter create an
                // empty content, which the next line replaces.
                if (this.VPNSubtype == "com.cisco.anyconnect.applevpn.plugin")
                {
                    this.VPNType = VPNType.VPNTypeCiscoAnyConnectType;
                    this.CiscoAnyConnectContent = new PHBVPNCiscoAnyConnectContent(dict);
                    this.CiscoAnyConnectContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    // On-demand domain list changes are watched in addition to property changes,
                    // so editing the list also marks the profile dirty.
                    this.CiscoAnyConnectContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "net.juniper.sslvpn") {
                    this.VPNType = VPNType.VPNTypeJuniperSSLType;
                    this.JuniperSSLContent = new PHBVPNJuniperSSLContent(dict);
                    this.JuniperSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.JuniperSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "com.f5.F5-Edge-Client.vpnplugin") {
                    this.VPNType = VPNType.VPNTypeF5SSLType;
                    this.F5SSLContent = new PHBVPNF5SSLContent(dict);
                    this.F5SSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.F5SSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "com.sonicwall.SonicWALL-SSLVPN.vpnplugin") {
                    this.VPNType = VPNType.VPNTypeSonicWALLSSLType;
                    this.SonicWALLSSLContent = new PHBVPNSonicWALLSSLContent(dict);
                    this.SonicWALLSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.SonicWALLSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "com.arubanetworks.aruba-via.vpnplugin") {
                    this.VPNType = VPNType.VPNTypeArubaSSLType;
                    this.ArubaSSLContent = new PHBVPNArubaSSLContent(dict);
                    this.ArubaSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.ArubaSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "com.checkpoint.CheckPoint-VPN.vpnplugin") {
                    this.VPNType = VPNType.VPNTypeCheckPointSSLType;
                    this.CheckPointSSLContent = new PHBVPNCheckPointSSLContent(dict);
                    this.CheckPointSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.CheckPointSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else if (this.VPNSubtype == "net.openvpn.OpenVPN-Connect.vpnplugin") {
                    this.VPNType = VPNType.VPNTypeOpenVPNSSLType;
                    this.OpenVPNSSLContent = new PHBVPNOpenVPNSSLContent(dict);
                    this.OpenVPNSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.OpenVPNSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                } else {
                    this.VPNType = VPNType.VPNTypeCustomSSLType;
                    this.CustomSSLContent = new PHBVPNCustomSSLContent(dict);
                    this.CustomSSLContent.VPNIdentifier = this.VPNSubtype;
                    this.CustomSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                    this.CustomSSLContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                    this.CustomSSLContent.Properties.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);
                }
            } else {
                // An unrecognized type only logs a warning. VPNType keeps the value it already
                // had, and the sub-dictionaries below are still read.
                ConfigKitSettings.Log.Warn("I have no idea what VPN Type: " + vpnType + " means.");
            }

            // If EAP is absent an empty content is created, so EAPContent is non-null after
            // initialization whichever branch runs. A direct cast is used, so an EAP value that is
            // not an object-keyed dictionary throws InvalidCastException.
            if (dict.ContainsKey("EAP"))
            {
                this.EAPContent = new PHBVPNEAPContent((IDictionary<object, object>)dict["EAP"]);
                dict.Remove("EAP");
            }
            else
            {
                this.EAPContent = new PHBVPNEAPContent();
            }
            // Attached after both branches so that loaded and default EAP contents alike mark the
            // profile dirty.
            this.EAPContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);

            // Same pattern as EAP: IPSecContent is non-null afterwards, and the consumed entry is
            // removed from dict.
            if (dict.ContainsKey("IPSec"))
            {
                this.IPSecContent = new PHBVPNIPSECContent((IDictionary<object, object>)dict["IPSec"]);
                dict.Remove("IPSec");
            }
            else
            {
                this.IPSecContent = new PHBVPNIPSECContent();
            }
            this.IPSecContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
            // IPSec content also carries an on-demand domain list, watched here like the vendor
            // contents' lists.
            this.IPSecContent.VPNOnDemandDomains.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Content_CollectionChanged);

            // PPP follows the same load-or-create pattern, so PPPContent is non-null after
            // initialization.
            if (dict.ContainsKey("PPP"))
            {
                this.PPPContent = new PHBVPNPPPContent((IDictionary<object, object>)dict["PPP"]);
                dict.Remove("PPP");
            }
            else
            {
                this.PPPContent = new PHBVPNPPPContent();
            }
            this.PPPContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);

            // The proxy entry is found through the shared key field, so reading and writing stay
            // on the same name.
            if (dict.ContainsKey(kSCEntNetProxies))
            {
                this.ProxyContent = new PHBVPNProxyContent((IDictionary<object, object>)dict[kSCEntNetProxies]);
                dict.Remove(kSCEntNetProxies);
            }
            else
            {
                this.ProxyContent = new PHBVPNProxyContent();
            }
            this.ProxyContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
        }

        /// <summary>
        /// Shared handler for property changes of every content object. It only sets IsDirty on the
        /// owning profile, and does nothing while the payload belongs to no profile.
        /// </summary>
        void Content_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.ConfigurationProfile != null)
            {
                this.ConfigurationProfile.IsDirty = true;
            }
        }

        /// <summary>
        /// Collection-change counterpart for on-demand domain lists and the custom properties list,
        /// with the same null check on the profile.
        /// </summary>
        void Content_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.ConfigurationProfile != null)
            {
                this.ConfigurationProfile.IsDirty = true;
            }
        }

        #endregion

        #region ToDictionary
        /// <summary>
        /// VPN Payload ToDictionary
        /// </summary>
        /// <returns></returns>
        public override IDictionary<object, object> ToDictionary()
        {
            // Builds the output in a fixed order: base entries, payload type, name, IPv4 flag,
            // display name, description, proxies, the type-specific sub-dictionaries, and finally
            // VPNType. Vendor types whose content is null are written without VPN or VendorConfig
            // entries instead of throwing.
            IDictionary<object, object> _toDictionary = base.ToDictionary();
           _toDictionary.Add(kPayloadType, "com.apple.vpn.managed");
            _toDictionary.Add("UserDefinedName", this.VPNConnectionName);

            Dictionary<object, object> _ipv4DictContent = new Dictionary<object, object>();
            // Mirrors the read in InitializeWithDictionary: true is written as 1 and false as 0,
            // and on reload only 1 turns back into true.
            int overridePrimaryValue = this.NetOverridePrimary ? 1 : 0;
            _ipv4DictContent.Add("OverridePrimary", overridePrimaryValue);
            _toDictionary.Add("IPv4", _ipv4DictContent);

            // IDictionary.Add throws on an existing key, so any display name from the base
            // dictionary is removed first. A connection named "Office" yields "VPN (Office)".
            if (_toDictionary.ContainsKey(kPayloadDisplayName))
            {
                _toDictionary.Remove(kPayloadDisplayName);
            }
            _toDictionary.Add(kPayloadDisplayName, "VPN (" + this.VPNConnectionName + ")");

            // Same remove-then-add step, replacing any base description with fixed text.
            if (_toDictionary.ContainsKey(kPayloadDescription))
            {
                _toDictionary.Remove(kPayloadDescription);
            }
            _toDictionary.Add(kPayloadDescription, "Configures VPN settings, including authentication.");
            // ProxyContent is expected to be non-null here; InitializeWithDictionary always
            // assigns one.
            _toDictionary.Add(kSCEntNetProxies, this.ProxyContent.ToDictionary());

            // Stays empty when VPNType matches no case below, in which case VPNType is written as
            // an empty string.
            string _VPNString = string.Empty;

            switch (this.VPNType)
            {
                case VPNType.VPNTypeL2TPType:
                    // L2TP requires EAP, PPP and IPSec content and throws on the first one that is
                    // null, leaving no partial result for the caller.
                    _VPNString = "L2TP";
                    if (this.EAPContent != null)
                    {
                        _toDictionary.Add("EAP", EAPContent.ToDictionary());
                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. L2TP Payloads require EAP content.");
                    }
                    if (this.PPPContent != null)
                    {
                        IDictionary<object, object> tmpPPPContentDict = this.PPPContent.ToDictionary();
                        // The three CCP keys are dropped from the PPP output for L2TP only; the
                        // PPTP branch keeps them. Remove simply returns false when a key is
                        // absent.
                        tmpPPPContentDict.Remove("CCPEnabled");
                        tmpPPPContentDict.Remove("CCPMPPE40Enabled");
                        tmpPPPContentDict.Remove("CCPMPPE128Enabled");

                        _toDictionary.Add("PPP", tmpPPPContentDict);

                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. L2TP Payloads require PPP content");
                    }
                    if (this.IPSecContent != null)
                    {
                        _toDictionary.Add("IPSec", this.IPSecContent.ToDictionary());
                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. L2TP Payloads require IPSec content.");
                    }
                    break;

                case VPNType.VPNTypePPTPType:
                    // PPTP writes EAP and PPP but no IPSec entry, even though the VPNType setter
                    // creates IPSec content for this type.
                    _VPNString = "PPTP";
                    if (this.EAPContent != null)
                    {
                        _toDictionary.Add("EAP", EAPContent.ToDictionary());
                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. PPTP Payloads require EAP content.");
                    }
                    if (this.PPPContent != null)
                    {
                        _toDictionary.Add("PPP", PPPContent.ToDictionary());
                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. PPTP Payloads require PPP content.");
                    }
                    break;

                case VPNType.VPNTypeCiscoType:
                    // The "IPSec" type string writes only the IPSec sub-dictionary. The EAP and
                    // PPP contents that the setter creates for this type are not serialized.
                    _VPNString = "IPSec";
                    if (this.IPSecContent != null)
                    {
                        _toDictionary.Add("IPSec", this.IPSecContent.ToDictionary());
                    }
                    else
                    {
                        throw new Exception("Invalid VPN Payload. IPSec Payloads require IPSec content.");
                    }
                    break;

                case VPNType.VPNTypeCiscoAnyConnectType:
                    // Vendor branches copy just the VPN and VendorConfig entries from the
                    // content's own dictionary and drop any other keys. The subtype is written as
                    // the same fixed string InitializeWithDictionary matches, so a reload selects
                    // the same content type.
                    _VPNString = "VPN";
                    if (this.CiscoAnyConnectContent != null)
                    {
                        IDictionary<object, object> tmpCiscoAnyConnectDict = this.CiscoAnyConnectContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpCiscoAnyConnectDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpCiscoAnyConnectDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "com.cisco.anyconnect.applevpn.plugin");
                    }
                    break;

                case VPNType.VPNTypeJuniperSSLType:
                    _VPNString = "VPN";
                    if (this.JuniperSSLContent != null)
                    {
                        IDictionary<object, object> tmpJuniperSSLDict = this.JuniperSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpJuniperSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpJuniperSSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "net.juniper.sslvpn");
                    }
                    break;

                case VPNType.VPNTypeF5SSLType:
                    _VPNString = "VPN";
                    if (this.F5SSLContent != null)
                    {
                        IDictionary<object, object> tmpF5SSLDict = this.F5SSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpF5SSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpF5SSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "com.f5.F5-Edge-Client.vpnplugin");
                    }
                    break;

                case VPNType.VPNTypeSonicWALLSSLType:
                    _VPNString = "VPN";
                    if (this.SonicWALLSSLContent != null)
                    {
                        IDictionary<object, object> tmpSonicWALLSSLDict = this.SonicWALLSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpSonicWALLSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpSonicWALLSSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "com.sonicwall.SonicWALL-SSLVPN.vpnplugin");
                    }
                    break;


                case VPNType.VPNTypeArubaSSLType:
                    _VPNString = "VPN";
                    if (this.ArubaSSLContent != null)
                    {
                        IDictionary<object, object> tmpArubaSSLDict = this.ArubaSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpArubaSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpArubaSSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "com.arubanetworks.aruba-via.vpnplugin");
                    }
                    break;

                case VPNType.VPNTypeCheckPointSSLType:
                    _VPNString = "VPN";
                    if (this.CheckPointSSLContent != null)
                    {
                        IDictionary<object, object> tmpCheckPointSSLDict = this.CheckPointSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpCheckPointSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpCheckPointSSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "com.checkpoint.CheckPoint-VPN.vpnplugin");
                    }
                    break;

                case VPNType.VPNTypeOpenVPNSSLType:
                    _VPNString = "VPN";
                    if (this.OpenVPNSSLContent != null)
                    {
                        IDictionary<object, object> tmpOpenVPNSSLDict = this.OpenVPNSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpOpenVPNSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpOpenVPNSSLDict[this.kVendorConfigKey]);
                        _toDictionary.Add("VPNSubType", "net.openvpn.OpenVPN-Connect.vpnplugin");
                    }
                    break;
                case VPNType.VPNTypeCustomSSLType:
                    // Checks the backing field, which is the same object CustomSSLContent returns.
                    _VPNString = "VPN";
                    if (this.customSSLContent != null)
                    {
                        IDictionary<object, object> tmpCustomSSLDict = this.CustomSSLContent.ToDictionary();
                        _toDictionary.Add("VPN", tmpCustomSSLDict["VPN"]);
                        _toDictionary.Add(this.kVendorConfigKey, tmpCustomSSLDict[this.kVendorConfigKey]);

                        // When VPNIdentifier is null no VPNSubType key is written. On reload the
                        // subtype then reads as empty and falls into the custom branch again.
                        if (CustomSSLContent.VPNIdentifier != null)
                        {
                            _toDictionary.Add("VPNSubType", this.CustomSSLContent.VPNIdentifier);
                        }
                    }
                    break;


            }

            // Written last, once the switch has chosen the string; for example VPNTypeCiscoType
            // yields "IPSec" and every plugin type yields "VPN".
            _toDictionary.Add("VPNType", _VPNString);

            return _toDictionary;
        }
        #endregion

        #region Identifier Suffix
        /// <summary>
        /// Payload Identifier Suffix
        /// </summary>
        public override string IdentifierSuffix
        {
            get
            {
                // Fixed suffix for this payload type's identifier.
                return "vpn";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Backing store for the user-defined connection name, written out as UserDefinedName.
        /// </summary>
        string vpnConnectionName;

        /// <summary>
        /// VPN User Defined Name
        /// </summary>
        public string VPNConnectionName
        {
            get { return vpnConnectionName; }
            set
            {
                validateConnectionName(ref value);

                // DisplayName is copied from the new name only when CheckPropertyChanged returns
                // true.
                if (this.CheckPropertyChanged<string>("VPNConnectionName", ref vpnConnectionName, ref value))
                {
                    this.DisplayName = this.vpnConnectionName;
                }
            }
        }

        bool netOverridePrimary;
        /// <summary>
        /// Serialized as the OverridePrimary entry of the IPv4 sub-dictionary, with 1 for true and
        /// 0 for false.
        /// </summary>
        public bool NetOverridePrimary
        {
            get { return netOverridePrimary; }
            set { this.CheckPropertyChanged<bool>("NetOverridePrimary", ref netOverridePrimary, ref value); }
        }

        /// <summary>
        /// EAP Content Data
        /// </summary>
        PHBVPNEAPContent eapContent;
        /// <summary>
        /// For L2TP and PPTP, ToDictionary throws if this is null.
        /// </summary>
        public PHBVPNEAPContent EAPContent
        {
            get { return eapContent; }
            set { this.CheckPropertyChanged<PHBVPNEAPContent>("EAPContent", ref eapContent, ref value); }
        }

        /// <summary>
        /// PPP Content Data
        /// </summary>
        PHBVPNPPPContent pppContent;
        /// <summary>
        /// For L2TP and PPTP, ToDictionary throws if this is null; for L2TP its CCP keys are
        /// stripped on output.
        /// </summary>
        public PHBVPNPPPContent PPPContent
        {
            get { return pppContent; }
            set { this.CheckPropertyChanged<PHBVPNPPPContent>("PPPContent", ref pppContent, ref value); }
        }

        /// <summary>
        /// IPSec content data
        /// </summary>
        PHBVPNIPSECContent ipsecContent;
        /// <summary>
        /// Serialized for L2TP and for the "IPSec" type; L2TP throws in ToDictionary if this is
        /// null.
        /// </summary>
        public PHBVPNIPSECContent IPSecContent
        {
            get { return ipsecContent; }
            set { this.CheckPropertyChanged<PHBVPNIPSECContent>("IPSecContent", ref ipsecContent, ref value); }
        }

        /// <summary>
        /// Proxy content data
        /// </summary>
        PHBVPNProxyContent proxyContent;
        /// <summary>
        /// Always serialized under the Proxies key, whatever the VPN type.
        /// </summary>
        public PHBVPNProxyContent ProxyContent
        {
            get { return proxyContent; }
            set { this.CheckPropertyChanged<PHBVPNProxyContent>("ProxyContent", ref proxyContent, ref value); }
        }

        VPNType vpnType;
        public VPNType VPNType
        {
            get { return vpnType; }
            set
            {
                // When CheckPropertyChanged reports a change, fresh content objects for the new
                // type are created and wired to the dirty handler. L2TP and PPTP get new IPSec and
                // PPP content, the IPSec type gets new EAP and PPP content, and each plugin type
                // gets a new empty vendor content. Contents belonging to other types are left as
                // they are.
                if (this.CheckPropertyChanged<VPNType>("VPNType", ref vpnType, ref value))
                {
                    switch (this.VPNType)
                    {
                        case VPNType.VPNTypeL2TPType:
                        case VPNType.VPNTypePPTPType:
                            this.IPSecContent = new PHBVPNIPSECContent();
                            this.PPPContent = new PHBVPNPPPContent();
                            this.IPSecContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            this.PPPContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeCiscoType:
                            this.EAPContent = new PHBVPNEAPContent();
                            this.PPPContent = new PHBVPNPPPContent();
                            this.EAPContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            this.PPPContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeCiscoAnyConnectType:
                            this.CiscoAnyConnectContent = new PHBVPNCiscoAnyConnectContent();
                            this.CiscoAnyConnectContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeJuniperSSLType:
                            this.JuniperSSLContent = new PHBVPNJuniperSSLContent();
                            this.JuniperSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeF5SSLType:
                            this.F5SSLContent = new PHBVPNF5SSLContent();
                            this.F5SSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeSonicWALLSSLType:
                            this.SonicWALLSSLContent = new PHBVPNSonicWALLSSLContent();
                            this.SonicWALLSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeArubaSSLType:
                            this.ArubaSSLContent = new PHBVPNArubaSSLContent();
                            this.ArubaSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeCheckPointSSLType:
                            this.CheckPointSSLContent = new PHBVPNCheckPointSSLContent();
                            this.CheckPointSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeOpenVPNSSLType:
                            this.OpenVPNSSLContent = new PHBVPNOpenVPNSSLContent();
                            this.OpenVPNSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;

                        case VPNType.VPNTypeCustomSSLType:
                            this.CustomSSLContent = new PHBVPNCustomSSLContent();
                            this.CustomSSLContent.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Content_PropertyChanged);
                            break;
                    }
                }
            }
        }

        string vpnSubtype;
        /// <summary>
        /// Holds the identifier read from VPNSubType. ToDictionary does not read this property; it
        /// writes fixed strings or the custom identifier instead.
        /// </summary>
        public string VPNSubtype
        {
            get { return vpnSubtype; }
            set { this.CheckPropertyChanged<string>("VPNSubtype", ref vpnSubtype, ref value); }
        }

        /// <summary>
        /// Cisco AnyConnect content data
        /// </summary>
        PHBVPNCiscoAnyConnectContent ciscoAnyConnectContent;
        /// <summary>
        /// Used only when VPNType is VPNTypeCiscoAnyConnectType.
        /// </summary>
        public PHBVPNCiscoAnyConnectContent CiscoAnyConnectContent
        {
            get { return ciscoAnyConnectContent; }
            set { this.CheckPropertyChanged<PHBVPNCiscoAnyConnectContent>("CiscoAnyConnectContent", ref ciscoAnyConnectContent, ref value); }
        }

        /// <summary>
        /// Juniper SSL content data
        /// </summary>
        PHBVPNJuniperSSLContent juniperSSLContent;
        public PHBVPNJuniperSSLContent JuniperSSLContent
        {
            get { return juniperSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNJuniperSSLContent>("JuniperSSLContent", ref juniperSSLContent, ref value); }
        }

        /// <summary>
        /// F5 Edge Client SSL content data
        /// </summary>
        PHBVPNF5SSLContent _f5SSLContent;
        public PHBVPNF5SSLContent F5SSLContent
        {
            get { return _f5SSLContent; }
            set { this.CheckPropertyChanged<PHBVPNF5SSLContent>("F5SSLContent", ref _f5SSLContent, ref value); }
        }

        /// <summary>
        /// SonicWALL Mobile Connect SSL content data
        /// </summary>
        PHBVPNSonicWALLSSLContent _sonicwallSSLContent;
        public PHBVPNSonicWALLSSLContent SonicWALLSSLContent
        {
            get { return _sonicwallSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNSonicWALLSSLContent>("SonicWALLSSLContent", ref _sonicwallSSLContent, ref value); }
        }

        /// <summary>
        /// Aruba VIA SSL content data
        /// </summary>
        PHBVPNArubaSSLContent _arubaSSLContent;
        public PHBVPNArubaSSLContent ArubaSSLContent
        {
            get { return _arubaSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNArubaSSLContent>("ArubaSSLContent", ref _arubaSSLContent, ref value); }
        }

        /// <summary>
        /// CheckPoint VPN content data
        /// </summary>
        PHBVPNCheckPointSSLContent _checkpointSSLContent;
        public PHBVPNCheckPointSSLContent CheckPointSSLContent
        {
            get { return _checkpointSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNCheckPointSSLContent>("CheckPointSSLContent", ref _checkpointSSLContent, ref value); }
        }

        /// <summary>
        /// OpenVPN Content data
        /// </summary>
        PHBVPNOpenVPNSSLContent _openvpnSSLContent;
        public PHBVPNOpenVPNSSLContent OpenVPNSSLContent
        {
            get { return _openvpnSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNOpenVPNSSLContent>("OpenVPNSSLContent", ref _openvpnSSLContent, ref value); }
        }

        PHBVPNCustomSSLContent customSSLContent;
        /// <summary>
        /// Used for any "VPN" subtype not recognized above; its VPNIdentifier carries the subtype
        /// string in both directions.
        /// </summary>
        public PHBVPNCustomSSLContent CustomSSLContent
        {
            get { return customSSLContent; }
            set { this.CheckPropertyChanged<PHBVPNCustomSSLContent>("CustomSSLContent", ref customSSLContent, ref value); }
        }

        #endregion

        #region Property Validation
        /// <summary>
        /// Returns true only for a non-null, non-empty string, so "" gives false. The value is
        /// passed by ref but not modified here.
        /// </summary>
        private bool validateConnectionName(ref string value)
        {
            bool _validates = false;

            if (value != null && value.Length > 0) 
            {
                _validates = true;
            }

            return _validates;
        }
        #endregion

        /// <summary>
        /// Appends the name, the override flag and each non-null EAP, PPP, IPSec and proxy content
        /// to the base text, one tab-indented line each. Vendor contents are not included.
        /// </summary>
        public override string ToString()
        {
            string TypeString = base.ToString();

            TypeString += "\n\tConnection Name: " + this.vpnConnectionName;
            TypeString += "\n\tNet Override Primary: " + this.netOverridePrimary;
            if (this.eapContent != null) TypeString += "\n\tEAP: " + this.eapContent.ToString();
            if (this.pppContent != null) TypeString += "\n\tPPP: " + this.pppContent.ToString();
            if (this.ipsecContent != null) TypeString += "\n\tIPSec: " + this.ipsecContent.ToString();
            if (this.proxyContent != null) TypeString += "\n\tProxy: " + this.proxyContent.ToString();

            return TypeString;
        }

        /// <summary>
        /// Two payloads are equal when their ToDictionary outputs serialize to identical XML plist
        /// strings; an obj that is null or not a VPNPayload gives false. ToDictionary runs on this
        /// payload first, so an L2TP or PPTP payload missing required content throws even when obj
        /// is null.
        /// </summary>
        public override bool Equals(object obj)
        {
            IDictionary<object, object> thisDict = this.ToDictionary();
            String thisStr = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(thisDict);

            VPNPayload otherPayload = obj as VPNPayload;
            if (otherPayload != null)
            {
                IDictionary<Object, Object> otherDict = otherPayload.ToDictionary();
                String otherStr = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(otherDict);

                return thisStr.Equals(otherStr);
            }

            return false;
        }

    }
}
