/*
 * Holds the EAP settings of a wireless payload as observable properties. It is built either with
 * defaults or from a parsed payload dictionary, and ToDictionary turns it back into a dictionary.
 * Loading maps the AcceptEAPTypes integers onto six boolean flags, uppercases certificate anchor
 * UUIDs and wraps each trusted server name in a TrustedServerNamesHelper; ToDictionary and
 * contentForAcceptedEAPTypes reverse those steps. Each PropertyChanged event and each edit to the
 * two collections marks the owning configuration profile dirty, but only once WirelessPayload
 * links this object to a payload that has a profile. Some setters cascade: requesting a connection
 * password blanks Password and toggles AutoJoin, and clearing a PAC flag clears the flags that
 * depend on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace Com.Apple.DTConfigKit
{    
    /// <summary>
    /// Every property setter goes through the base class's CheckPropertyChanged. The class
    /// subscribes to its own PropertyChanged event at the end of each constructor, and that
    /// subscription is what marks the profile dirty.
    /// </summary>
    public class WirelessEAPContent : PropertyNotificationBase
    {
        // Payload Keys
        const string PHBWirelessEAPContent_UserNameKey                      = "UserName";            
        const string PHBWirelessEAPContent_UserPasswordKey                  = "UserPassword";        
        /// <summary>
        /// RequestConnectionPassword is read from and written under this key. ToDictionary writes
        /// it in place of UserPassword whenever it is true.
        /// </summary>
        const string PHBWirelessEAPContent_RequestConnectionPasswordKey     = "OneTimeUserPassword"; 
        const string PHBWirelessEAPContent_AcceptEAPTypesKey                = "AcceptEAPTypes";      
        /// <summary>
        /// This key string also serves as the property-change name raised by the
        /// TLSTrustedCertificates setter.
        /// </summary>
        const string PHBWirelessEAPContent_TLSTrustedCertificatesKey        = "TLSTrustedCertificates"; 
        const string PHBWirelessEAPContent_TLSTrustedServersKey             = "TLSTrustedServerNames"; 
        const string PHBWirelessEAPContent_TLSAllowTrustExceptionsKey       = "TLSAllowTrustExceptions"; 
        const string PHBWirelessEAPContent_TLSInnerAuthenticationKey        = "TTLSInnerAuthentication"; 
        const string PHBWirelessEAPContent_OuterIdentityKey                 = "OuterIdentity"; 
        const string PHBWirelessEAPContent_EAPFASTUsePACKey                 = "EAPFASTUsePAC"; 
        const string PHBWirelessEAPContent_EAPFASTProvisionPACKey           = "EAPFASTProvisionPAC"; 
        const string PHBWirelessEAPContent_EAPFASTProvisionPACAnonymouslyKey = "EAPFASTProvisionPACAnonymously"; 


        // Payload Values
        private string username;
        private string password;
        private bool requestConnectionPassword;
        private bool acceptTLS;
        private bool acceptLEAP;
        private bool acceptTTLS;
        private bool acceptPEAP;
        private bool acceptEAPFAST;
        private bool acceptEAPSIM;
        /// <summary>
        /// Certificate anchor UUIDs, read from and written under the literal key
        /// PayloadCertificateAnchorUUID rather than one of the constants above.
        /// </summary>
        private ObservableCollection<string> tlsTrustedCertificateUUIDs;
        private List<EAPWirelessEAPCertificate> tlsTrustedCertificates;
        /// <summary>
        /// Trusted server names held as helper objects; ToDictionary writes only their ServerName
        /// strings, as a plain list.
        /// </summary>
        private ObservableCollection<TrustedServerNamesHelper> tlsTrustedServerNames;
        private bool tlsAllowTrustExceptions;
        private string tlsInnerAuthentication;
        private string outerIdentity;
        private bool eapFastUsePAC;
        private bool eapFastProvisionPAC;
        private bool eapFastProvisionPACAnonymously;
        /// <summary>
        /// These are kept as fields so the constructors subscribe the same delegate instances to
        /// PropertyChanged and to both collections.
        /// </summary>
        private PropertyChangedEventHandler payloadChangedEventHandler;
        private System.Collections.Specialized.NotifyCollectionChangedEventHandler payloadCollectionChangedEventHandler;
      

        /// <summary>
        /// The properties are assigned before the handler is subscribed on the last line, so the
        /// defaults raise no dirty marking. WirelessPayload is still null here, so the
        /// RequestConnectionPassword setter leaves AutoJoin alone.
        /// </summary>
        public WirelessEAPContent()
        {
            this.payloadChangedEventHandler = new PropertyChangedEventHandler(Payload_PropertyChanged);
            this.payloadCollectionChangedEventHandler = new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Payload_CollectionChanged);

            this.Username = String.Empty;
            this.RequestConnectionPassword = false;
            this.AcceptTLS = false;
            this.AcceptLEAP = false;
            this.AcceptTTLS = false;
            this.AcceptPEAP = false;
            this.AcceptEAPFAST = false;
            this.AcceptEAPSIM = false;
            // Trust exceptions default to true and inner authentication to MSCHAPv2, the same
            // values the dictionary constructor uses when those keys are missing.
            this.TLSAllowTrustExceptions = true;
            this.TLSInnerAuthentication = "MSCHAPv2";
            this.outerIdentity = String.Empty;
            this.EAPFastUsePAC = false;
            this.EAPFastProvisionPAC = false;
            this.EAPFastProvisionPACAnonymously = false;

            // Each collection is created before its CollectionChanged handler is attached, so only
            // later adds and removes reach Payload_CollectionChanged.
            this.TLSTrustedServerNames = new ObservableCollection<TrustedServerNamesHelper>();
            this.TLSTrustedServerNames.CollectionChanged += this.payloadCollectionChangedEventHandler;

            this.TLSTrustedCertificateUUIDs = new ObservableCollection<string>();
            this.TLSTrustedCertificateUUIDs.CollectionChanged += this.payloadCollectionChangedEventHandler;

            PropertyChanged += this.payloadChangedEventHandler;
        }

        /// <summary>
        /// A missing key leaves its property at the type default unless a default is assigned
        /// explicitly below. The bool and IList&lt;object&gt; casts require the stored values to
        /// have exactly those runtime types.
        /// </summary>
        public WirelessEAPContent(IDictionary<object, object> d)
        {            
            this.payloadCollectionChangedEventHandler = new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Payload_CollectionChanged);
            this.payloadChangedEventHandler = new PropertyChangedEventHandler(Payload_PropertyChanged);

            this.Username = PropertyNotificationBase.StringForKey(d, PHBWirelessEAPContent_UserNameKey, null);
            this.Password = PropertyNotificationBase.StringForKey(d, PHBWirelessEAPContent_UserPasswordKey, null);
            // This is set after Password. A dictionary with OneTimeUserPassword true therefore
            // ends with Password blanked by the setter, even when UserPassword was present.
            this.RequestConnectionPassword = PropertyNotificationBase.BooleanForKey(d, PHBWirelessEAPContent_RequestConnectionPasswordKey, false);

            if (d.ContainsKey(PHBWirelessEAPContent_AcceptEAPTypesKey))
            {
                try
                {
                    // Each entry is turned into text, parsed as an integer and cast to
                    // WirelessEAPType. Numbers that match none of the six cases fall to default
                    // and are ignored, and a duplicate only sets the same flag again. Example: a
                    // list holding the values of the TTLS and PEAP members sets AcceptTTLS and
                    // AcceptPEAP and leaves the other four flags false.
                    IList<object> types = (IList<object>)d[PHBWirelessEAPContent_AcceptEAPTypesKey];
                    foreach (object o in types)
                    {
                        WirelessEAPType type = (WirelessEAPType)Int32.Parse(o.ToString());

                        switch (type)
                        {
                            case WirelessEAPType.WirelessEAPTLSType:
                                this.AcceptTLS = true;
                                break;
                            case WirelessEAPType.WirelessEAPLEAPType:
                                this.AcceptLEAP = true;
                                break;
                            case WirelessEAPType.WirelessEAPTTLSType:
                                this.AcceptTTLS = true;
                                break;
                            case WirelessEAPType.WirelessEAPPEAPType:
                                this.AcceptPEAP = true;
                                break;
                            case WirelessEAPType.WirelessEAPFastType:
                                this.AcceptEAPFAST = true;
                                break;
                            case WirelessEAPType.WirelessEAPSIMType:
                                this.AcceptEAPSIM = true;
                                break;
                            default:
                                break;
                        }       
                    }

                    
                }
                catch (InvalidCastException e)
                {
                    // Only a cast failure is caught here. It is logged through
                    // ConfigKitSettings.Log, and any flags already set by earlier entries stay
                    // set.
                    ConfigKitSettings.Log.WarnException("Invalid EAP types. Exception: ", e);
                }
            }
            if (d.ContainsKey(PHBWirelessEAPContent_TLSAllowTrustExceptionsKey))
            {
                this.TLSAllowTrustExceptions = (bool) d[PHBWirelessEAPContent_TLSAllowTrustExceptionsKey];
            }
            else
            {
                // default 
                this.TLSAllowTrustExceptions = true;
            }

            if (d.ContainsKey(PHBWirelessEAPContent_OuterIdentityKey))
            {
                // OuterIdentity is read for any EAP type, but ToDictionary writes it back only
                // while EnableOuterIdentity is true.
                this.OuterIdentity = d[PHBWirelessEAPContent_OuterIdentityKey].ToString();
            }

            // Example: a missing key and an empty string both give MSCHAPv2, while a value such as
            // PAP is kept as given.
            this.TLSInnerAuthentication = "MSCHAPv2";
            if (d.ContainsKey(PHBWirelessEAPContent_TLSInnerAuthenticationKey))
            {
                string inAuth = d[PHBWirelessEAPContent_TLSInnerAuthenticationKey].ToString();
                if (inAuth.Length == 0) inAuth = "MSCHAPv2";
                this.TLSInnerAuthentication = inAuth;
            }

            if (d.ContainsKey("PayloadCertificateAnchorUUID"))
            {
                this.TLSTrustedCertificateUUIDs = new ObservableCollection<string>();
                // UUIDs are stored uppercase so that willRemovePayload, which uppercases the
                // removed payload's UUID, can find them by plain string equality.
                foreach (object cert in (IList<object>)d["PayloadCertificateAnchorUUID"])
                {
                    string certStr = cert as string;
                    certStr = certStr.ToUpper();
                    this.TLSTrustedCertificateUUIDs.Add(certStr);
                }                
            }
            else
            {
                this.TLSTrustedCertificateUUIDs = new ObservableCollection<string>();
            }

            // The handler is attached only after the collection is filled, so loading does not
            // count as a change.
            TLSTrustedCertificateUUIDs.CollectionChanged += payloadCollectionChangedEventHandler;

            // TLS Server Names
            if (d.ContainsKey(PHBWirelessEAPContent_TLSTrustedServersKey))
            {
                this.TLSTrustedServerNames = new ObservableCollection<TrustedServerNamesHelper>();
                IList<object> servers = (IList<object>)d[PHBWirelessEAPContent_TLSTrustedServersKey];
                foreach (object server in servers)
                {                    
                    // A null or empty name leaves ServerName at its empty default, because the
                    // helper's setter ignores such values.
                    TrustedServerNamesHelper helper = new TrustedServerNamesHelper((string)server);
                    this.TLSTrustedServerNames.Add(helper);
                }                
            }
            else
            {
                this.TLSTrustedServerNames = new ObservableCollection<TrustedServerNamesHelper>();
            }
            TLSTrustedServerNames.CollectionChanged += payloadCollectionChangedEventHandler;

            // The PAC flags are read in dependency order. A false EAPFASTUsePAC clears the two
            // provisioning flags, but values read for those flags afterwards are stored as given.
            if (d.ContainsKey(PHBWirelessEAPContent_EAPFASTUsePACKey))
            {
                this.EAPFastUsePAC = (bool)d[PHBWirelessEAPContent_EAPFASTUsePACKey];
            }

            if (d.ContainsKey(PHBWirelessEAPContent_EAPFASTProvisionPACKey))
            {
                this.EAPFastProvisionPAC = (bool)d[PHBWirelessEAPContent_EAPFASTProvisionPACKey];
            }

            if (d.ContainsKey(PHBWirelessEAPContent_EAPFASTProvisionPACAnonymouslyKey))
            {
                this.EAPFastProvisionPACAnonymously = (bool)d[PHBWirelessEAPContent_EAPFASTProvisionPACAnonymouslyKey];
            }

            // Subscribed last, so none of the assignments above mark a profile dirty.
            PropertyChanged += this.payloadChangedEventHandler;
        }           

        /// <summary>
        /// Back-link to the owning payload. It is the only route by which changes here reach the
        /// profile's IsDirty flag and by which RequestConnectionPassword changes AutoJoin. Neither
        /// constructor sets it.
        /// </summary>
        public WirelessPayload WirelessPayload
        {
            get { return this.wirelessPayload; }
            set { this.CheckPropertyChanged("WirelessPayload", ref this.wirelessPayload, ref value); }
        }
        private WirelessPayload wirelessPayload;

        /// <summary>
        /// Uses the same test as CanUseOuterAuthentication; ToDictionary uses this one to decide
        /// whether OuterIdentity is written. Example: with only AcceptTLS true this is false, so a
        /// non-empty OuterIdentity is left out of the dictionary.
        /// </summary>
        public bool EnableOuterIdentity
        {
            get 
            {
                return (this.AcceptTTLS || this.AcceptPEAP || this.AcceptEAPFAST);
            }
        }

        public string Username
        {
            get { return this.username; }
            set { this.CheckPropertyChanged("Username", ref this.username, ref value); }
        }

        public string Password
        {
            get { return this.password; }
            set { this.CheckPropertyChanged("Password", ref this.password, ref value); }
        }

        public bool RequestConnectionPassword
        {
            get { return this.requestConnectionPassword; }
            set 
            {
                // The side effects below run on every assignment, after the base call. True blanks
                // Password and turns AutoJoin off on a linked payload; false turns AutoJoin back
                // on. With no linked payload, only the Password change happens.
                this.CheckPropertyChanged("RequestConnectionPassword", ref this.requestConnectionPassword, ref value);

                if (this.RequestConnectionPassword)
                {
                    this.Password = "";

                    if (this.WirelessPayload != null)
                    {
                        this.WirelessPayload.AutoJoin = false;
                    }

                }
                else if (this.WirelessPayload != null)
                {
                    this.WirelessPayload.AutoJoin = true;
                }
            }
        }

        public bool AcceptTLS
        {
            get { return this.acceptTLS; }
            set { this.CheckPropertyChanged("AcceptTLS", ref this.acceptTLS, ref value); }
        }
        
        public bool AcceptLEAP
        {
            get { return this.acceptLEAP; }
            set { this.CheckPropertyChanged("AcceptLEAP", ref this.acceptLEAP, ref value); }
        }
        
        public bool AcceptTTLS
        {
            get { return this.acceptTTLS; }
            set   
            {
                // Also raises a change for CanUseOuterAuthentication, a computed property with no
                // setter of its own, so anything bound to it rereads it. AcceptPEAP and
                // AcceptEAPFAST do the same.
                this.CheckPropertyChanged("AcceptTTLS", ref this.acceptTTLS, ref value);
                // cheesey, but works.
                this.FirePropertyChanged("CanUseOuterAuthentication");
            }
        }

        public bool AcceptPEAP
        {
            get { return this.acceptPEAP; }
            set 
            {
                this.CheckPropertyChanged("AcceptPEAP", ref this.acceptPEAP, ref value);
                this.FirePropertyChanged("CanUseOuterAuthentication");
            }
        }
        
        public bool AcceptEAPFAST
        {
            get { return this.acceptEAPFAST; }
            set 
            {
                this.CheckPropertyChanged("AcceptEAPFAST", ref this.acceptEAPFAST, ref value);
                this.FirePropertyChanged("CanUseOuterAuthentication");
            }
        }
        
        public bool AcceptEAPSIM
        {
            get { return this.acceptEAPSIM; }
            set { this.CheckPropertyChanged("AcceptEAPSIM", ref this.acceptEAPSIM, ref value); }
        }

        public bool CanUseOuterAuthentication
        {
            get
            {
                return (this.AcceptTTLS || this.AcceptPEAP || this.AcceptEAPFAST);
            }
        }

        public ObservableCollection<string> TLSTrustedCertificateUUIDs
        {
            get { return this.tlsTrustedCertificateUUIDs; }
            set { this.CheckPropertyChanged("TLSTrustedCertificateUUIDs", ref this.tlsTrustedCertificateUUIDs, ref value); }
        }

        public List<EAPWirelessEAPCertificate> TLSTrustedCertificates
        {
            get { return this.tlsTrustedCertificates; }
            set { this.CheckPropertyChanged(PHBWirelessEAPContent_TLSTrustedCertificatesKey, ref this.tlsTrustedCertificates, ref value); }
        }

        /*
         * primarily for the benefit of the GUI, converting a comma delimited string into a list
         * as listening to deeper modifications of the TLSTrustedServerNamesList at an interface level
         * is incredibly complex.
         */
        public ObservableCollection<TrustedServerNamesHelper> TLSTrustedServerNames
        {
            get { return this.tlsTrustedServerNames; }
            set { this.CheckPropertyChanged(PHBWirelessEAPContent_TLSTrustedServersKey, ref this.tlsTrustedServerNames, ref value); }
        }

        /*
         * True if server certificate verification may allow exceptions. This includes:¥ the certificate is not trusted on the device¥ there are certificate errors, such as an expired certificate or a name mismatch
         * If false, the authentication will fail on the client side when there are any certificate verification errors. Certificates need to be individually approved, but can be approved in bulk on a per-EAP-Server basis.
         * 
         * Default is true. (HR: TLSAllowTrustExceptions)
         */        
        public bool TLSAllowTrustExceptions
        {
            get { return this.tlsAllowTrustExceptions; }
            set { this.CheckPropertyChanged(PHBWirelessEAPContent_TLSAllowTrustExceptionsKey, ref this.tlsAllowTrustExceptions, ref value); }
        }

        /*
         * Allowed values:

               “PAP”: Password Authentication Protocol

               “CHAP”: Challenge-Handshake Authentication Protocol

               “MSCHAP", “MSCHAPv2”: Microsoft CHAP versions 1 and 2

               “EAP”: Extensible Authentication Protocol

           This is combined with Username and Password to produce the expected “username/password” for an (e.g.) EAPTTLS/inner MSCHAP request. Defaults to “”, meaning MSCHAPv2.
         */
        public string TLSInnerAuthentication
        {
            get { return this.tlsInnerAuthentication; }
            set { this.CheckPropertyChanged("TLSInnerAuthentication", ref this.tlsInnerAuthentication, ref value); }
        }

        /*
         * Outer identity. Optional. String. Only if Allowed EAP types is any of EAP-TTLS, EAP-FAST, PEAP.
             Use this as the outer identity for EAP-TTLS, EAP-FAST or PEAP. For security reasons, keep this field empty if possible.
             */        
        public string OuterIdentity
        {
            get { return this.outerIdentity; }
            set { this.CheckPropertyChanged(PHBWirelessEAPContent_OuterIdentityKey, ref this.outerIdentity, ref value); }
        }

        /*
         * HR
         * Boolean. If True, allows using PACs for EAP-FAST. 
         * Defaults to False.Only if “EAP-FAST” is an accepted EAP type.
         */
        public bool EAPFastUsePAC
        {
            get { return this.eapFastUsePAC; }
            set
            {
                this.CheckPropertyChanged("EAPFastUsePAC", ref this.eapFastUsePAC, ref value);

                // Clearing this flag clears EAPFastProvisionPAC, whose own setter in turn clears
                // EAPFastProvisionPACAnonymously. Setting this flag to true changes neither.
                if (!value)
                {
                    this.EAPFastProvisionPAC = false;
                    this.EAPFastProvisionPACAnonymously = false;
                }
            }
        }

        /*
         * HR
         * Boolean. If True, enables PAC Auto-Provisioning. 
         * Defaults to False. Only if EAPFASTUsePAC is true.
         */
        public bool EAPFastProvisionPAC
        {
            get { return this.eapFastProvisionPAC; }
            set { 
                this.CheckPropertyChanged("EAPFastProvisionPAC", ref this.eapFastProvisionPAC, ref value);

                // Clearing provisioning also clears anonymous provisioning; setting it to true
                // does not turn EAPFastUsePAC on.
                if (!value)
                {
                    this.EAPFastProvisionPACAnonymously = false;
                }
            }
        }

        /* HR:
         * Boolean. Allows using unauthenticated server PAC requests (such as within an anonymous TLS protection phase1). 
         * Defaults to False. Only if EAPFASTUsePAC is true.
         */
        public bool EAPFastProvisionPACAnonymously
        {
            get { return this.eapFastProvisionPACAnonymously; }
            set { this.CheckPropertyChanged("EAPFastProvisionPACAnonymously", ref this.eapFastProvisionPACAnonymously, ref value); }
        }

        /// <summary>
        /// Builds the payload dictionary. Optional strings and lists are written only when
        /// non-empty, but the three PAC flags and the trust exception flag are always written, even
        /// when EAP-FAST is not accepted.
        /// </summary>
        public IDictionary<object,object> ToDictionary()
        {
            // Example: Username u, RequestConnectionPassword true, only AcceptTTLS true and other
            // defaults give UserName, OneTimeUserPassword, TTLSInnerAuthentication MSCHAPv2, the
            // three PAC flags false, TLSAllowTrustExceptions true and AcceptEAPTypes with one
            // entry. UserPassword is absent.
            IDictionary<object,object> d = new Dictionary<object,object>();            
                        
            if (!String.IsNullOrEmpty(this.Username))
            {
                d.Add(PHBWirelessEAPContent_UserNameKey, this.Username);
            }
            // A requested connection password replaces the stored password: at most one of the two
            // keys is written.
            if (this.RequestConnectionPassword)
            {
                d.Add(PHBWirelessEAPContent_RequestConnectionPasswordKey, this.RequestConnectionPassword);
            }
            else if (!String.IsNullOrEmpty(this.Password))
            {
                d.Add(PHBWirelessEAPContent_UserPasswordKey, this.Password); // we don't worry about blanking previous passwords, since we don't store them.
            }
            if (this.AcceptTTLS)
            {
                d.Add(PHBWirelessEAPContent_TLSInnerAuthenticationKey, this.TLSInnerAuthentication);
            }
            if (this.EnableOuterIdentity && !String.IsNullOrEmpty(this.OuterIdentity))
            {
                d.Add(PHBWirelessEAPContent_OuterIdentityKey, this.OuterIdentity);
            }


            d.Add(PHBWirelessEAPContent_EAPFASTUsePACKey, this.EAPFastUsePAC);
            d.Add(PHBWirelessEAPContent_EAPFASTProvisionPACKey, this.EAPFastProvisionPAC);
            d.Add(PHBWirelessEAPContent_EAPFASTProvisionPACAnonymouslyKey, this.EAPFastProvisionPACAnonymously);
            d.Add(PHBWirelessEAPContent_TLSAllowTrustExceptionsKey, this.TLSAllowTrustExceptions);

            // UUIDs are uppercased on output as well as on load, so entries added to the
            // collection in any letter case are written uppercase.
            if (this.TLSTrustedCertificateUUIDs.Count > 0)
            {
                // uppercase, uppercase, uppercase..argh.
                List<object> uuids = new List<object>();
                foreach (string uuid in this.TLSTrustedCertificateUUIDs)
                {
                    uuids.Add(uuid.ToUpper());
                }
                d.Add("PayloadCertificateAnchorUUID", uuids);
            }

            if (this.TLSTrustedServerNames != null && this.TLSTrustedServerNames.Count > 0)
            {
                List<object> servers = new List<object>();
                foreach (TrustedServerNamesHelper server in this.TLSTrustedServerNames)
                {
                    servers.Add(server.ServerName);
                }
                d.Add(PHBWirelessEAPContent_TLSTrustedServersKey, servers);
            }
            
            // The key is left out entirely when no type is accepted, rather than written as an
            // empty list.
            IList<object> ats = this.contentForAcceptedEAPTypes();
            if (ats.Count > 0)
            {
                d.Add(PHBWirelessEAPContent_AcceptEAPTypesKey, ats);
            }
            return d;
        }

        /// <summary>
        /// Any PropertyChanged event raised on this object, including the CanUseOuterAuthentication
        /// notifications, marks the profile dirty. This happens only while the object is linked;
        /// changes made before linking are not recorded.
        /// </summary>
        void Payload_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.WirelessPayload != null && this.WirelessPayload.ConfigurationProfile != null)
            {                
                this.WirelessPayload.ConfigurationProfile.IsDirty = true;                
            }
        }

        /// <summary>
        /// Edits to either collection follow the same route as property changes.
        /// </summary>
        void Payload_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.WirelessPayload != null && this.WirelessPayload.ConfigurationProfile != null)
            {
                this.WirelessPayload.ConfigurationProfile.IsDirty = true;
            }
        }

        // workflow helpers
        public void willRemovePayload(Payload removedPayload)
        {            
            // Drops the removed payload's uppercased UUID from the trusted anchors.
            // ObservableCollection.Remove matches by string equality and does nothing when the
            // UUID is absent; a removal raises CollectionChanged and so marks the profile dirty.
            this.TLSTrustedCertificateUUIDs.Remove(removedPayload.UUID.ToString().ToUpper());
        }

        public void willAddPayload(Payload addedPayload)
        {            
        }
        

        /// <summary>
        /// Emits the integer value of each accepted type in a fixed order: TLS, LEAP, TTLS, PEAP,
        /// FAST, SIM. A round trip through the dictionary constructor can therefore reorder the
        /// list, and it drops duplicates and unknown numbers.
        /// </summary>
        public IList<object> contentForAcceptedEAPTypes()
        {
            IList<object> d = new List<object>();
            if (this.AcceptTLS)
            {
                d.Add((int)WirelessEAPType.WirelessEAPTLSType);
            }
            if (this.AcceptLEAP)
            {
                d.Add((int)WirelessEAPType.WirelessEAPLEAPType);
            }
            if (this.AcceptTTLS)
            {
                d.Add((int)WirelessEAPType.WirelessEAPTTLSType);
            }
            if (this.AcceptPEAP)
            {
                d.Add((int)WirelessEAPType.WirelessEAPPEAPType);
            }
            if (this.AcceptEAPFAST)
            {
                d.Add((int)WirelessEAPType.WirelessEAPFastType);
            }
            if (this.AcceptEAPSIM)
            {
                d.Add((int)WirelessEAPType.WirelessEAPSIMType);
            }

            return d;
        }


        public override string ToString()
        {
            // Only Username, the connection password flag and the six type flags are appended,
            // each on its own tab-indented line. Password and the TLS, outer identity and PAC
            // settings are left out.
            string me = base.ToString();

            me = me + "\n\tUsername: " + this.username;
            me = me + "\n\tRequest Connection Password: " + this.requestConnectionPassword;
            me = me + "\n\tAccept TLS: " + this.acceptTLS.ToString();
            me = me + "\n\tAccept LEAP: " + this.acceptLEAP.ToString();
            me = me + "\n\tAccept TTLS: " + this.acceptTTLS.ToString();
            me = me + "\n\tAccept PEAP: " + this.acceptPEAP.ToString();
            me = me + "\n\tAccept EAPFast: " + this.acceptEAPFAST.ToString();
            me = me + "\n\tAccept EAPSIM: " + this.acceptEAPSIM.ToString();
 
            return me;            
        }
    }

    /// <summary>
    /// Wraps one trusted server name in a dependency property so that each list entry can be edited
    /// and bound on its own; ToDictionary reads ServerName from each entry.
    /// </summary>
    public class TrustedServerNamesHelper : System.Windows.DependencyObject {
        public static readonly System.Windows.DependencyProperty ServerNameProperty = System.Windows.DependencyProperty.Register(
            "ServerName", typeof(System.String), typeof(Com.Apple.DTConfigKit.TrustedServerNamesHelper), TrustedServerNamesHelper.GetServerNamePropertyMetadata());

        public TrustedServerNamesHelper() : 
                base()
        {
            // A helper created without a name starts from the WiFiDefaultCertName string resource.
            // If that resource is null or empty, the setter ignores it and ServerName stays at the
            // empty default.
            this.ServerName = Com.Apple.DTConfigKit.StringResources.WiFiDefaultCertName;
        }

        public TrustedServerNamesHelper(string name) : 
                base()
        {
            this.ServerName = name;            
        }

        public string ServerName
        {
            get
            {
                return ((string)(this.GetValue(Com.Apple.DTConfigKit.TrustedServerNamesHelper.ServerNameProperty)));
            }
            set
            {
                // Null and empty assignments are dropped, so a name can never be cleared through
                // this property. It keeps its last accepted value, or the empty default if none
                // was ever accepted.
                if (!string.IsNullOrEmpty(value))
                {
                    this.SetValue(Com.Apple.DTConfigKit.TrustedServerNamesHelper.ServerNameProperty, value);
                }                
            }
        }

        private static System.Windows.PropertyMetadata GetServerNamePropertyMetadata()
        {
            System.Windows.PropertyMetadata tempPropertyMetadata = new System.Windows.PropertyMetadata();
            // This default is what GetValue returns until an assignment is accepted.
            tempPropertyMetadata.DefaultValue = "";
            tempPropertyMetadata.PropertyChangedCallback = new System.Windows.PropertyChangedCallback(TrustedServerNamesHelper.OnServerNameTextChanged);
            return tempPropertyMetadata;
        }

        private static void OnServerNameTextChanged(System.Windows.DependencyObject element, System.Windows.DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
