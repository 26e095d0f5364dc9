namespace Com.Apple.DTConfigKit
{
    using System;
    using System.Collections.Generic;
    using Com.Apple.CoreFoundation;

    /// <summary>
    /// Payload object for com.apple.carddav.account account payloads.
    /// </summary>
    public class CardDAVPayload : Payload
    {
        #region Constructors

        /// <summary>
        /// Creates a new CardDAVPayload loaded with default values.
        /// </summary>
        public CardDAVPayload()
        {
            // The template plist supplies every field's starting value; the description is then
            // overwritten so a fresh payload never shows the template's own text.
            IDictionary<object, object> lContentTemplate = GetResourcePlistNamed(TemplatePlistName);
            this.InitializeWithDictionary(lContentTemplate);
            this.AccountDescription = StringResources.CardDAVDefaultDescription;
        }

        /// <summary>
        /// Initializes a new CardDAVPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be utilized at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public CardDAVPayload(IDictionary<object, object> aDictionary)
            : base(aDictionary)
        {
            this.InitializeWithDictionary(aDictionary);
        }

        /// <summary>
        /// Initializes a new CardDAVPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be utilized at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public void InitializeWithDictionary(IDictionary<object, object> aDictionary)
        {
            base.InitializeWithDictionary(aDictionary);
            // Each key falls back to a default when missing, so a dictionary lacking any CardDAV
            // key still yields a usable payload with SSL on port 8843.
            this.AccountDescription = this.StringForKey(aDictionary, kMCCardDAVAccountDescription, StringResources.CardDAVDefaultDescription);
            this.Hostname = this.StringForKey(aDictionary, kMCCardDAVHostName, "");
            this.Username = this.StringForKey(aDictionary, kMCCardDAVAccountUsername, "");
            this.Password = this.StringForKey(aDictionary, kMCCardDAVAccountPassword, "");
            // UseSSL is set before Port, so the port swap in the UseSSL setter runs against the
            // port from the previous load; Port is then overwritten by the next line anyway.
            this.UseSSL = this.BooleanForKey(aDictionary, kMCCardDAVUseSSL, true);
            this.Port = this.IntForKey(aDictionary, kMCCardDAVPort, 8843);
            this.PrincipalURL = this.StringForKey(aDictionary, kMCCardDAVPrincipalURL, "");
        }

        #endregion
        #region Public Vars

        /// <summary>
        /// The name of the template to load for this payload
        /// </summary>
        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBCardDAVContentTemplate.plist";
        /// <summary>
        /// CardDAV payload type.
        /// </summary>
        public static string kCardDAVPayloadType = "com.apple.carddav.account";

        private static string kMCCardDAVAccountDescription = "CardDAVAccountDescription";
        private static string kMCCardDAVHostName = "CardDAVHostName";
        private static string kMCCardDAVAccountUsername = "CardDAVUsername";
        private static string kMCCardDAVAccountPassword = "CardDAVPassword";
        private static string kMCCardDAVUseSSL = "CardDAVUseSSL";
        private static string kMCCardDAVPort = "CardDAVPort";
        private static string kMCCardDAVPrincipalURL = "CardDAVPrincipalURL";

        #endregion
        #region Private Vars

 		private string _accountDescription;
        /// <summary>
        /// User visible description of CardDAV account.
        /// </summary>
        public string AccountDescription
        {
  			get { return this._accountDescription; }
            set { this.CheckPropertyChanged<String>("AccountDescription", ref this._accountDescription, ref value); }
        }

		private string _hostname;
		/// <summary>
        /// Hostname for the server URL.
        /// </summary>
        public string Hostname
        {
            get { return this._hostname; }
            set
            {
                // The hostname is stored even when empty; validation only records "Hostname" in
                // InvalidPropertyNames so the payload reports itself incomplete.
                this.validateHostname(ref value);

                this.CheckPropertyChanged<String>("Hostname", ref this._hostname, ref value);
            }
        }

		private bool _useSSL;
		/// <summary>
        /// Use SSL?
        /// </summary>
        /// <remarks>
        /// In case the setting is changed from the UI, we want to change the port number to be compatible
        /// with the new setting.
        /// </remarks>
        public bool UseSSL
        {
            get { return this._useSSL; }
            set
            {
                // Property changing
                if (value != this._useSSL)
                {
                    // Only the stock ports are swapped, so a custom port survives an SSL toggle;
                    // for example 8800 becomes 8843 when SSL is switched on, but 9000 stays 9000.
                    if (value == true && Port == 8800)
                    {
                        // changed from 8800 to 8843
                        Port = 8843;
                    }
                    else if (value == false && Port == 8843)
                    {
                        Port = 8800;
                    }
                }

                this.CheckPropertyChanged<Boolean>("UseSSL", ref this._useSSL, ref value);
            }
        }

		private string _username;
        /// <summary>
        /// CardDAV account username.
        /// </summary>
        public string Username
        {
            get { return this._username; }
            set { this.CheckPropertyChanged<String>("Username", ref this._username, ref value); }
        }

		private string _password;
        /// <summary>
        /// CardDAV account password.
        /// </summary>
        public string Password
        {
            get { return this._password; }
            set { this.CheckPropertyChanged<String>("Password", ref this._password, ref value); }
        }

		private int _port;
        /// <summary>
        /// Port number for server. Normally 8843 for SSL, 8800 for non-SSL.
        /// </summary>
        public int Port
        {
            get { return this._port; }
            set { this.CheckPropertyChanged<Int32>("Port", ref this._port, ref value); }
        }

		private string _principalURL;
		/// <summary>
        /// URL to CardDAV Principal.
        /// </summary>
        public string PrincipalURL
        {
            get { return this._principalURL; }
            set { this.CheckPropertyChanged<String>("PrincipalURL", ref this._principalURL, ref value); }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Validation for the hostname
        /// </summary>
        /// <param name="value">The value to validate</param>
        /// <returns>True, if value is a valid hostname</returns>
        private bool validateHostname(ref string value)
        {
            bool valid = false;

            // A null or empty hostname marks the property invalid; the Contains check keeps the
            // name from being listed twice after repeated bad values.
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
        #region Dictionary Overrides

        /// <summary>
        /// Returns an argument dictionary for createProfileFromTemplate:...withArguments:
        /// based upon this payload and the parent's contents.
        /// </summary>
        /// <returns>
        /// A dictionary of the arguments to utilized when configuring the supplied template.
        /// </returns>
        public override IDictionary<object,object> ToDictionary()
        {
            // Get the ancestor's contents
            IDictionary<object, object> additionalArguments = base.ToDictionary();

            // Augment with this payload's contents
            if (additionalArguments.ContainsKey(kPayloadDescription))
            {
                // The base dictionary may already hold a description and display name; removing
                // them first lets Add succeed instead of throwing on a duplicate key.
                additionalArguments.Remove(kPayloadDescription);
            }
            additionalArguments.Add(kPayloadDescription, "Configures CardDAV account.");

            if (additionalArguments.ContainsKey(kPayloadDisplayName))
            {
                additionalArguments.Remove(kPayloadDisplayName);
            }
            additionalArguments.Add(kPayloadDisplayName, "CardDAV (" + this.AccountDescription + ")");

            // Specialized stuff
            additionalArguments.Add(kPayloadType, kCardDAVPayloadType);
            additionalArguments.Add(kMCCardDAVAccountDescription, this.AccountDescription);
            additionalArguments.Add(kMCCardDAVHostName, this.Hostname);
            // Username and Password are written only when non-empty, so they must never be null
            // here or Length throws; the loader always supplies "" as a default.
            if (this.Username.Length > 0)
            {
                additionalArguments.Add(kMCCardDAVAccountUsername, this.Username);
            }
            if (this.Password.Length > 0)
            {
                additionalArguments.Add(kMCCardDAVAccountPassword, this.Password);
            }
            additionalArguments.Add(kMCCardDAVUseSSL, this.UseSSL);
            // A port of zero or less is left out of the output entirely.
            if (this.Port > 0)
            {
                additionalArguments.Add(kMCCardDAVPort, this.Port);
            }
            if (this.PrincipalURL.Length > 0)
            {
                additionalArguments.Add(kMCCardDAVPrincipalURL, this.PrincipalURL);
            }

            return (additionalArguments);
        }

        #endregion
        public override string IdentifierSuffix
        {
            get { return "carddav"; }
        }
        /// <summary>
        /// Equality compares the serialized XML of both payloads, so two payloads are equal exactly
        /// when every emitted key and value matches; GetHashCode is not overridden to match.
        /// </summary>
        public override bool Equals(Object obj)
        {
            IDictionary<object, object> payload1 = this.ToDictionary();
            var xml1 = CFConverter.XMLStringFromManagedPropertyList(payload1);

            CardDAVPayload cardDAVPayload = obj as CardDAVPayload;
            if (cardDAVPayload != null)
            {
                IDictionary<object, object> payload2 = cardDAVPayload.ToDictionary();
                var xml2 = CFConverter.XMLStringFromManagedPropertyList(payload2);
                return xml1.Equals(xml2);

            }
            return false;
        }
    }
}
