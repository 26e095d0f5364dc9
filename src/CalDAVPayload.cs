/*
 * Models a CalDAV account payload as a set of properties, filled either from a bundled template
 * plist or from a caller's dictionary, and written back out by ToDictionary. Every setter passes
 * its value through CheckPropertyChanged. The Hostname setter first updates InvalidPropertyNames,
 * and the UseSSL setter may rewrite Port. InitializeWithDictionary sets UseSSL before Port, so a
 * stored port wins over the SSL port swap. Equality compares the XML form of two ToDictionary
 * results, so any difference in emitted keys or values makes two payloads unequal.
 */
using Com.Apple.CoreFoundation;
using System.Collections.Generic;

namespace Com.Apple.DTConfigKit {
    /// <summary>
    /// Use this payload to allow Calendar.app to connect to a desired CalDAV account
    /// </summary>
    public class CalDAVPayload : Payload {
        /// <summary>
        /// Resource name that the parameterless constructor passes to GetResourcePlistNamed to seed
        /// the default values.
        /// </summary>
        static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBCalDAVContentTemplate.plist";
        static string kCalDAVPayloadType = "com.apple.caldav.account";

        /// <summary>
        /// Keys under which the account fields are read in InitializeWithDictionary and written in
        /// ToDictionary. Changing one means a dictionary using the old key is no longer read.
        /// </summary>
        static string kMCCalDAVAccountDescription = "CalDAVAccountDescription";
        static string kMCCalDAVHostName = "CalDAVHostName";
        static string kMCCalDAVAccountUsername = "CalDAVUsername";
        static string kMCCalDAVAccountPassword = "CalDAVPassword";
        static string kMCCalDAVUseSSL = "CalDAVUseSSL";
        static string kMCCalDAVPort = "CalDAVPort";
        static string kMCCalDAVPrincipalURL = "CalDAVPrincipalURL";

        string _accountDescription;
        public string AccountDescription {
            get { return _accountDescription; }
            set { CheckPropertyChanged("AccountDescription", ref _accountDescription, ref value); }
        }
        
        string _hostname;
        public string Hostname {
            get { return _hostname; }
            set {
                // This only records whether the value is valid. The value is stored whatever the
                // result, so an empty hostname is kept and is merely listed in
                // InvalidPropertyNames.
                validateHostname(ref value);
                CheckPropertyChanged("Hostname", ref _hostname, ref value); 
            }
        }

        bool _useSSL;
        public bool UseSSL {
            get { return _useSSL; }
            // The port swap applies only on a real change and only to the two paired ports.
            // Turning SSL on with port 8008 gives 8443, and turning it off with 8443 gives 8008.
            // Any other port, such as 443, is left as it is.
            set { if (value != _useSSL) {
                    if (value == true && Port == 8008) {
                        Port = 8443;
                    } else if (value == false && Port == 8443) {
                        Port = 8008;
                    }
                }
                CheckPropertyChanged("UseSSL", ref _useSSL, ref value); 
            }
        }

        string _username;
        public string Username {
            get { return _username; }
            set { CheckPropertyChanged("Username", ref _username, ref value); }
        }

        string _password;
        public string Password {
            get { return _password; }
            set { CheckPropertyChanged("Password", ref _password, ref value); }
        }

        int _port;
        public int Port {
            get { return _port; }
            set { CheckPropertyChanged("Port", ref _port, ref value); }
        }

        string _principalURL;
        public string PrincipalURL {
            get { return _principalURL; }
            set { CheckPropertyChanged("PrincipalURL", ref _principalURL, ref value);  }
        }

        public override string IdentifierSuffix {
            get { return "caldav"; }
        }

        // Used for error validation. Expects the hostname to be passed as "value", the function will then validate it and return whether or not it is valid
        private bool validateHostname(ref string value) {
            // Keeps InvalidPropertyNames holding "Hostname" at most once. A non-empty value
            // removes it, and a null or empty value adds it only if it is absent.
            bool valid = false;
            if (value != null && value.Length > 0) {
                this.InvalidPropertyNames.Remove("Hostname");
                valid = true;
            }
            else if (!this.InvalidPropertyNames.Contains("Hostname")) {
                InvalidPropertyNames.Add("Hostname");
            }
            return valid;
        }

        /// <summary>
        /// Designated init - populates reasonable default value.
        /// </summary>
        public CalDAVPayload() {
            // Set default values from plist
            IDictionary<object, object> defaultValues = this.GetResourcePlistNamed(TemplatePlistName);
            // Template values load first. The description is then replaced by the localized
            // default, whatever the template held.
            this.InitializeWithDictionary(defaultValues);
            this.AccountDescription = StringResources.CalDAVDefaultDescription ;
        }

        public CalDAVPayload(IDictionary<object, object> d) : base(d) {
            this.InitializeWithDictionary(d);
        }

        public void InitializeWithDictionary(IDictionary<object, object> d) {
            base.InitializeWithDictionary(d);
            // Missing keys fall back to defaults: the localized description, empty strings for the
            // text fields, SSL on and port 8443.
            this.AccountDescription = this.StringForKey(d, CalDAVPayload.kMCCalDAVAccountDescription, StringResources.CalDAVDefaultDescription);
            this.Hostname = this.StringForKey(d, CalDAVPayload.kMCCalDAVHostName, "");
            this.Username = this.StringForKey(d, CalDAVPayload.kMCCalDAVAccountUsername, "");
            this.Password = this.StringForKey(d, CalDAVPayload.kMCCalDAVAccountPassword, "");
            // UseSSL must be set before Port. Its setter may swap 8008 and 8443, and the Port
            // assignment that follows then overwrites that with the stored port, or with 8443 when
            // the key is absent.
            this.UseSSL = this.BooleanForKey(d, CalDAVPayload.kMCCalDAVUseSSL, true);
            Port = this.IntForKey(d, kMCCalDAVPort, 8443);
            PrincipalURL = this.StringForKey(d, CalDAVPayload.kMCCalDAVPrincipalURL, "");
        }
        
        override public IDictionary<object, object> ToDictionary() {
            IDictionary<object, object> result = base.ToDictionary();

            // Description and display name are removed before Add because Add rejects a key that
            // already exists. This replaces whatever values the base dictionary held.
            if (result.ContainsKey(kPayloadDescription)) {
                result.Remove(kPayloadDescription);
            }
            result.Add(kPayloadDescription, "Configures CalDAV account.");
            if (result.ContainsKey(kPayloadDisplayName)) {
                result.Remove(kPayloadDisplayName);
            }
            // For example, an AccountDescription of "Work" gives the display name "CalDAV (Work)".
            result.Add(kPayloadDisplayName, "CalDAV (" + this.AccountDescription + ")");
            // Set the payload type
            result.Add(kPayloadType, kCalDAVPayloadType);
            // Now set the specific details
            result.Add(kMCCalDAVAccountDescription, this.AccountDescription);
            result.Add(kMCCalDAVHostName, this.Hostname);
            // User name is optional, add only if present.
            if (Username.Length > 0) {
                result.Add(kMCCalDAVAccountUsername, this.Username);
            }
            // Password is optional, add only if present.
            if (Password.Length > 0) {
                result.Add(kMCCalDAVAccountPassword, this.Password);
            }
            result.Add(kMCCalDAVUseSSL, this.UseSSL);
            // A port of zero or less is left out of the payload entirely.
            if (Port > 0) {
                result.Add(kMCCalDAVPort, Port);
            }
            if (PrincipalURL.Length > 0) {
                result.Add(kMCCalDAVPrincipalURL, this.PrincipalURL);
            }
            return result;
        }

        public override bool Equals(object obj) {
            // Both sides are serialized to property-list XML and compared as strings, so equality
            // follows the emitted keys and values. Any object that is not a CalDAVPayload is
            // unequal.
            string objString = CFConverter.XMLStringFromManagedPropertyList(this.ToDictionary());
            CalDAVPayload calobj = obj as CalDAVPayload;
            if (calobj != null) {
                string calString = CFConverter.XMLStringFromManagedPropertyList(calobj.ToDictionary());
                return objString.Equals(calString);
            }
            return false;
        }
    }
}
