namespace Com.Apple.DTConfigKit
{
    using System;
    using System.Collections.ObjectModel;
    using Com.Apple.CoreFoundation;
    using System.Collections.Generic;

    /// <summary>
    /// Payload object for com.apple.ldap.account Account.
    /// </summary>
    public class LDAPPayload : Payload
    {
        #region Constructors

        public LDAPPayload()
        {
            IDictionary<object, object> lContentTemplate = GetResourcePlistNamed(TemplatePlistName);
            // The template loads first and may leave SearchSettings empty, so one default search
            // setting is added afterwards to give every new payload at least one entry.
            this.InitializeWithDictionary(lContentTemplate);

            // create default description names:
            this.AccountDescription = StringResources.LDAPDefaultDescription;

            // init the list
            this.SearchSettings.Add(new LDAPSearchSetting());
        }

        /// <summary>
        /// Initializes a new LDAPPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be utilized at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public LDAPPayload(IDictionary<object,object> aDictionary)
            : base(aDictionary)
        {
            this.InitializeWithDictionary(aDictionary);
        }

        /// <summary>
        /// Initializes a new LDAPPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be used at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public void InitializeWithDictionary(IDictionary<object,object> aDictionary)
        {
            base.InitializeWithDictionary(aDictionary);
            this.AccountDescription = this.StringForKey(aDictionary, kMCLDAPAccountDescription, "");
            this.Hostname = this.StringForKey(aDictionary, kMCLDAPAccountHostName, "");
            this.Username = this.StringForKey(aDictionary, kMCLDAPAccountUsername, "");
            this.Password = this.StringForKey(aDictionary, kMCLDAPAccountPassword, "");
            // LDAP has no port field, so unlike CardDAV toggling SSL changes nothing else.
            this.UseSSL = this.BooleanForKey(aDictionary, kMCLDAPAccountUseSSL, true);

            // The collection is replaced rather than cleared, so re-initializing drops any
            // settings added earlier and bindings to the old collection stop seeing changes.
            this.SearchSettings = new ObservableCollection<LDAPSearchSetting>();
            if (aDictionary.ContainsKey(kMCLDAPSearchSettings))
            {
                // Each entry must be a dictionary; any other element type throws an
                // InvalidCastException here.
                IList<object> lSettings = (IList<object>)aDictionary[kMCLDAPSearchSettings];
                foreach (object item in lSettings)
                {
                    LDAPSearchSetting lSetting = new LDAPSearchSetting((IDictionary<object,object>)item);
                    this.SearchSettings.Add(lSetting);
                }

                // The search settings key is removed from the caller's dictionary once consumed,
                // so the same dictionary cannot be loaded twice with its settings intact.
                aDictionary.Remove(kMCLDAPSearchSettings);
            }
        }

        #endregion
        #region Public Vars

        /// <summary>
        /// The name of the template to load for this payload
        /// </summary>
        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBLDAPContentTemplate.plist";

        private static string kLDAPPayloadType = "com.apple.ldap.account";
        private static string kMCLDAPAccountDescription = "LDAPAccountDescription";
        private static string kMCLDAPAccountHostName = "LDAPAccountHostName";
        private static string kMCLDAPAccountUsername = "LDAPAccountUserName";
        private static string kMCLDAPAccountPassword = "LDAPAccountPassword";
        private static string kMCLDAPAccountUseSSL = "LDAPAccountUseSSL";
        private static string kMCLDAPSearchSettings = "LDAPSearchSettings";

        #endregion
        #region Public Properties

		private string _accountDescription;
        /// <summary>
        /// User visible description of LDAP account.
        /// </summary>
        public string AccountDescription
        {
			get { return this._accountDescription; }
            set { this.CheckPropertyChanged<String>("AccountDescription", ref this._accountDescription, ref value); }
        }

		private string _hostname;
        /// <summary>
        /// Hostname for LDAP server.
        /// </summary>
        public string Hostname
        {
            get { return this._hostname; }
            set
            {
                this.validateHostName(ref value);

                this.CheckPropertyChanged<String>("Hostname", ref this._hostname, ref value);
            }
        }

		private bool _useSSL;
        /// <summary>
        /// Use SSL?
        /// </summary>
        public bool UseSSL
        {
			get { return this._useSSL; }
            set { this.CheckPropertyChanged<Boolean>("UseSSL", ref this._useSSL, ref value); }
        }

		private string _username;
        /// <summary>
        /// LDAP account username.
        /// </summary>
        public string Username
        {
            get { return this._username; }
            set { this.CheckPropertyChanged<String>("Username", ref this._username, ref value); }
        }

		private string _password;
        /// <summary>
        /// LDAP account password.
        /// </summary>
        public string Password
        {
            get { return this._password; }
            set { this.CheckPropertyChanged<String>("Password", ref this._password, ref value); }
        }

		private ObservableCollection<LDAPSearchSetting> _searchSettings;
        /// <summary>
        /// List of search paths to use when searching LDAP account.
        /// </summary>
        public ObservableCollection<LDAPSearchSetting> SearchSettings
        {
            get
            {
                if (this._searchSettings == null)
                {
                    this._searchSettings = new ObservableCollection<LDAPSearchSetting>();
                }
                return (this._searchSettings);
            }
            set { this.CheckPropertyChanged<ObservableCollection<LDAPSearchSetting>>("SearchSettings", ref this._searchSettings, ref value); }
        }
        public override string IdentifierSuffix
        {
            get { return "ldap"; }
        }       
        #endregion

        #region Internal Methods

        #region Dictionary Overrides

        /// <summary>
        /// Returns an argument dictionary for createProfileFromTemplate:...withArguments:
        /// based upon this payload and the parent's contents.
        /// </summary>
        /// <returns>
        /// A dictionary of the arguments to utilized when configuring the supplied template.
        /// </returns>
        public override IDictionary<object, object> ToDictionary()
        {
            // Get the ancestor's contents
            IDictionary<object, object> additionalArguments = base.ToDictionary();

            // Augment with this payload's contents
            if (additionalArguments.ContainsKey(kPayloadDisplayName))
            {
                additionalArguments.Remove(kPayloadDisplayName);
            }
            additionalArguments.Add(kPayloadDisplayName, "LDAP (" + this.AccountDescription + ")");

            if (additionalArguments.ContainsKey(kPayloadDescription))
            {
                additionalArguments.Remove(kPayloadDescription);
            }

            additionalArguments.Add(kPayloadDescription, "Configures LDAP account.");

            // Specialized stuff
            additionalArguments.Add(kPayloadType, kLDAPPayloadType);
            additionalArguments.Add(kMCLDAPAccountDescription, this.AccountDescription);
            additionalArguments.Add(kMCLDAPAccountHostName, this.Hostname);
            // Unlike CardDAV, username and password are always emitted, even when empty.
            additionalArguments.Add(kMCLDAPAccountUsername, this.Username);
            additionalArguments.Add(kMCLDAPAccountPassword, this.Password);
            additionalArguments.Add(kMCLDAPAccountUseSSL, this.UseSSL);

            // Each search setting becomes its own dictionary, preserving list order in the output.
            IList<object> settings = new List<object>();
            foreach (LDAPSearchSetting setting in this.SearchSettings)
            {
                settings.Add(setting.ToDictionary());
            }
            additionalArguments.Add(kMCLDAPSearchSettings, settings);

            return (additionalArguments);
        }

        #endregion

        /// <summary>
        /// Internal logic to validate the HostName to ensure that the value is a valid HostName
        /// </summary>
        /// <param name="value">The value to check to ensure a valid HostName</param>
        /// <returns>True, if the HostName is valid</returns>
        private bool validateHostName(ref string value)
        {
            bool valid = false;

            if (value != null && value.Length > 0)
            {
                InvalidPropertyNames.Remove("Hostname");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("Hostname"))
                {
                    InvalidPropertyNames.Add("Hostname");
                }
            }

            return (valid);
        }

        #endregion
        /// <summary>
        /// Equality compares the serialized XML of both payloads, including every search setting in
        /// order.
        /// </summary>
        public override bool Equals(Object obj)
        {
            IDictionary<object, object> payload1 = this.ToDictionary();
            var xml1 = CFConverter.XMLStringFromManagedPropertyList(payload1);

            LDAPPayload lDAPPayload = obj as LDAPPayload;
            if (lDAPPayload != null)
            {
                IDictionary<object, object> payload2 = lDAPPayload.ToDictionary();
                var xml2 = CFConverter.XMLStringFromManagedPropertyList(payload2);
                return xml1.Equals(xml2);

            }
            return false;
        }
    }
}
