/*
 * Holds the settings of one managed email account and converts them to and from a property-list
 * dictionary keyed by the string constants below. Loading runs through InitializeWithDictionary,
 * which reads each key with a fallback default, maps stored strings to EmailAccountType and
 * EmailAuthenticationType values, and assigns everything through the public setters. ToDictionary
 * performs the reverse mapping. Each setter passes its backing field by reference to the base
 * CheckPropertyChanged, and several setters have side effects: the account type and SSL flags
 * reset port numbers, and the shared-password flag clears the outgoing password, so the order of
 * assignments matters. Equality compares the serialized XML text of two payloads.
 */
using Com.Apple.CoreFoundation;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Com.Apple.DTConfigKit {

    /// <summary>
    /// Outside the property bodies, fields are read directly only in ToString and in the two
    /// password checks of ToDictionary. Every write outside the properties goes through the
    /// setters, so their validation and port side effects always apply.
    /// </summary>
    public class EmailPayload : Payload {
        /// <summary>
        /// Starts as IMAP, so DefaultIncomingPort yields 143 or 993 until a dictionary selects POP.
        /// An unrecognized account type in a dictionary leaves this value as it was.
        /// </summary>
        private EmailAccountType accountType = EmailAccountType.PHBEmailAccountIMAPType;
        private string accountDescription;
        private string ownerName;
        private string emailAddress;
        private string incomingMailServerName;
        /// <summary>
        /// Zero counts as "not set" in the AccountType setter, which replaces it with the default
        /// port for the new type.
        /// </summary>
        private int incomingMailServerPort;
        private string incomingMailUsername;
        private string incomingMailIMAPPrefix;
        private string incomingMailPassword;
        private EmailAuthenticationType incomingMailAuthenticationType;
        private bool incomingMailUseSSL;
        private string outgoingMailServerName;
        private int outgoingMailServerPort;
        private string outgoingMailUsername;
        private string outgoingMailPassword;
        private EmailAuthenticationType outgoingMailAuthenticationType;
        private bool outgoingMailUseSSL;
        private bool outgoingPasswordSameAsIncoming;
        private bool preventAppSheet;
        private bool preventMove;
        private bool preventRecentsSyncing;
        private bool sMIMEEnabled;
        /// <summary>
        /// Guid.Empty means no certificate is chosen. ToDictionary writes these only when S/MIME is
        /// enabled and the value is not empty.
        /// </summary>
        private Guid sMIMEEncryptionCertificateUUID;
        private Guid sMIMESigningCertificateUUID;
        /// <summary>
        /// These keys are read by InitializeWithDictionary and written by ToDictionary, so renaming
        /// one changes both formats at once. Existing dictionaries that use the old key would then
        /// load that setting as its default.
        /// </summary>
        private static string kMCEmailAccountType = "EmailAccountType";
        private static string kMCEmailAccountName = "EmailAccountName";
        private static string kMCEmailAddress = "EmailAddress";
        private static string kMCMailEmailAccountDescription = "EmailAccountDescription";
        private static string kMCEmailIncomingServerHostName = "IncomingMailServerHostName";
        private static string kMCEmailIncomingServerHostPort = "IncomingMailServerPortNumber";
        private static string kMCEmailIncomingServerUserName = "IncomingMailServerUsername";
        private static string kMCEmailIncomingServerAuthentication = "IncomingMailServerAuthentication";
        private static string kMCEmailIncomingServerUseSSL = "IncomingMailServerUseSSL";
        private static string kMCEmailIncomingServerIMAPPathPrefix = "IncomingMailServerIMAPPathPrefix";
        private static string kMCEmailIncomingPassword = "IncomingPassword";
        private static string kMCEmailOutgoingServerHostName = "OutgoingMailServerHostName";
        private static string kMCEmailOutgoingServerHostPort = "OutgoingMailServerPortNumber";
        private static string kMCEmailOutgoingServerUserName = "OutgoingMailServerUsername";
        private static string kMCEmailOutgoingServerAuthentication = "OutgoingMailServerAuthentication";
        private static string kMCEmailOutgoingServerUseSSL = "OutgoingMailServerUseSSL";
        private static string kMCEmailOutgoingPassword = "OutgoingPassword";
        private static string kMCEmailOutgoingServerUsesIncomingPassword = "OutgoingPasswordSameAsIncomingPassword";
        private static string kMCEmailPreventAppSheet = "PreventAppSheet";
        private static string kMCEmailPreventMove = "PreventMove";
        private static string kMCEmailPreventRecentsSyncing = "disableMailRecentsSyncing";
        private static string kMCEmailSMIMEEnabled = "SMIMEEnabled";
        private static string kMCEmailSMIMEEncryptionCertificateUUID = "SMIMEEncryptionCertificateUUID";
        private static string kMCEmailSMIMESigningCertificateUUID = "SMIMESigningCertificateUUID";
        /// <summary>
        /// Values stored under kMCEmailAccountType. They are compared with ==, which is an ordinal,
        /// case-sensitive string match, so any other spelling is logged and ignored.
        /// </summary>
        private static string kMCEmailAccountTypeIMAP = "EmailTypeIMAP";
        private static string kMCEmailAccountTypePOP = "EmailTypePOP";
        /// <summary>
        /// Values stored under both authentication keys. Each maps one-to-one to an
        /// EmailAuthenticationType member in InitializeWithDictionary and back again in
        /// ToDictionary.
        /// </summary>
        private static string kMCEmailServerAuthenticationNone = "EmailAuthNone";
        private static string kMCEmailServerAuthenticationPassword = "EmailAuthPassword";
        private static string kMCEmailServerAuthenticationCRAMMD5 = "EmailAuthCRAMMD5";
        private static string kMCEmailServerAuthenticationNTLM = "EmailAuthNTLM";
        private static string kMCEmailServerAuthenticationHTTPMD5 = "EmailAuthHTTPMD5";

        /// <summary>
        /// Manifest resource name of the embedded template plist that the parameterless constructor
        /// loads through GetResourcePlistNamed.
        /// </summary>
        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBEmailContentTemplate.plist";

        /// <summary>
        /// Defaults returned by DefaultIncomingPort and DefaultOutgoingPort. The two SMTP values
        /// are both 587, so the outgoing default is 587 whichever SSL flag is passed.
        /// </summary>
        private static int kDefaultIMAPPort = 143;
        private static int kDefaultIMAPOnSSLPort = 993;
        private static int kDefaultPOPPort = 110;
        private static int kDefaultPOPOnSSLPort = 995;
        private static int kDefaultSMTPPort = 587;
        private static int kDefaultSMTPOnSSLPort = 587;


        /// <summary>
        /// A non-empty value removes "AccountDescription" from InvalidPropertyNames, while null or
        /// "" adds it. The Contains check keeps the name from being listed twice. The ref parameter
        /// is not modified, and the returned bool reports the same outcome.
        /// </summary>
        private bool validateAccountDescription(ref String value) {
            bool update = false;
            if (value != null && value.Length > 0) {
                InvalidPropertyNames.Remove("AccountDescription");
                update = true;
            } else {
                if (!InvalidPropertyNames.Contains("AccountDescription")) {
                    InvalidPropertyNames.Add("AccountDescription");
                }
            }
            return update;
        }

        /// <summary>
        /// Follows the same rule as validateAccountDescription under the entry
        /// "IncomingMailServer". That entry differs from the property name IncomingMailServerName,
        /// so code that looks for the invalid entry must use this exact string.
        /// </summary>
        private bool validateIncomingMailServer(ref String value) {
            bool update = false;
            if (value != null && value.Length > 0) {
                InvalidPropertyNames.Remove("IncomingMailServer");
                update = true;
            } else {
                if (!InvalidPropertyNames.Contains("IncomingMailServer")) {
                    InvalidPropertyNames.Add("IncomingMailServer");
                }
            }
            return update;
        }

        /// <summary>
        /// Follows the same rule under the entry "OutgoingMailServer". The outgoing host is
        /// validated independently of the incoming one.
        /// </summary>
        private bool validateOutgoingMailServer(ref String value) {
            bool update = false;
            if (value != null && value.Length > 0) {
                InvalidPropertyNames.Remove("OutgoingMailServer");
                update = true;
            } else {
                if (!InvalidPropertyNames.Contains("OutgoingMailServer")) {
                    InvalidPropertyNames.Add("OutgoingMailServer");
                }
            }
            return update;
        }

        public EmailAccountType AccountType {
            get { return accountType; }
            set {
                // The port is computed from the type before and after the change so the setter can
                // tell whether the current port is still the old default. Example: an IMAP account
                // without SSL on 143 switched to POP gives oldPort 143 and newPort 110, so the
                // port becomes 110, while a custom port such as 2143 is left alone. The second
                // call reads AccountType after CheckPropertyChanged and so sees the new type.
                int oldPort = DefaultIncomingPort(AccountType, IncomingMailUseSSL);
                CheckPropertyChanged<EmailAccountType>("AccountType", ref this.accountType, ref value);
                int newPort = DefaultIncomingPort(AccountType, IncomingMailUseSSL);

                // This is a bit of a confusing test:
                // we strive here to set the default incoming port for you as a convenience
                // but if you've already set some wierd value on the port we won't perturb it.
                if (IncomingMailServerPort == oldPort || IncomingMailServerPort == 0) {
                    // Assigning through the property rather than the field routes the port change
                    // through CheckPropertyChanged like any other edit.
                    IncomingMailServerPort = newPort;
                }
            }

        }

        public string AccountDescription {
            get { return accountDescription; }
            set {
                // Validation runs on every assignment, even when the value is unchanged, so
                // InvalidPropertyNames always reflects the latest value.
                validateAccountDescription(ref value);
                CheckPropertyChanged<string>("AccountDescription", ref this.accountDescription, ref value);
            }
        }

        public string OwnerName {
            get { return ownerName; }
            set { CheckPropertyChanged<string>("OwnerName", ref this.ownerName, ref value); }
        }

        public string EmailAddress {
            get { return emailAddress; }
            set { CheckPropertyChanged<string>("EmailAddress", ref this.emailAddress, ref value); }
        }

        public string IncomingMailServerName {
            get { return incomingMailServerName; }
            set {
                validateIncomingMailServer(ref value);
                CheckPropertyChanged<string>("IncomingMailServerName", ref this.incomingMailServerName, ref value);
            }
        }

        /// <summary>
        /// There is no range check here. Any int, including 0 or a negative number, is stored and
        /// later written as-is by ToDictionary.
        /// </summary>
        public int IncomingMailServerPort {
            get { return incomingMailServerPort; }
            set { CheckPropertyChanged<int>("IncomingMailServerPort", ref this.incomingMailServerPort, ref value); }
        }

        public string IncomingMailUsername {
            get { return incomingMailUsername; }
            set { CheckPropertyChanged<string>("IncomingMailUsername", ref this.incomingMailUsername, ref value); }
        }

        /// <summary>
        /// The password is held as plain text. ToDictionary writes it only when it is non-empty,
        /// and ToString leaves it out.
        /// </summary>
        public string IncomingMailPassword {
            get { return incomingMailPassword; }
            set { CheckPropertyChanged<string>("IncomingMailPassword", ref this.incomingMailPassword, ref value); }
        }

        public string IncomingMailIMAPPrefix {
            get { return incomingMailIMAPPrefix; }
            set { CheckPropertyChanged<string>("IncomingMailIMAPPrefix", ref this.incomingMailIMAPPrefix, ref value); }
        }

        public EmailAuthenticationType IncomingMailAuthenticationType {
            get { return incomingMailAuthenticationType; }
            set {
                CheckPropertyChanged<EmailAuthenticationType>("IncomingMailAuthenticationType", ref this.incomingMailAuthenticationType, ref value);
            }
        }

        public bool IncomingMailUseSSL {
            get { return incomingMailUseSSL; }
            set {
                CheckPropertyChanged<bool>("IncomingMailUseSSL", ref this.incomingMailUseSSL, ref value);
                // Unlike the AccountType setter, this always replaces the port with the default
                // for the current type and the new flag, discarding a custom port. For example,
                // turning SSL on for a POP account sets 995. A custom port must be assigned after
                // this flag.
                IncomingMailServerPort = DefaultIncomingPort(AccountType, IncomingMailUseSSL);
            }
        }

        public string OutgoingMailServerName {
            get { return outgoingMailServerName; }
            set {
                validateOutgoingMailServer(ref value);
                CheckPropertyChanged<string>("OutgoingMailServerName", ref this.outgoingMailServerName, ref value);
            }
        }

        public int OutgoingMailServerPort {
            get { return outgoingMailServerPort; }
            set { CheckPropertyChanged<int>("OutgoingMailServerPort", ref this.outgoingMailServerPort, ref value); }
        }

        public string OutgoingMailUsername {
            get { return outgoingMailUsername; }
            set { CheckPropertyChanged<string>("OutgoingMailUsername", ref this.outgoingMailUsername, ref value); }
        }

        public string OutgoingMailPassword {
            get { return outgoingMailPassword; }
            set { CheckPropertyChanged<string>("OutgoingMailPassword", ref this.outgoingMailPassword, ref value); }
        }

        public EmailAuthenticationType OutgoingMailAuthenticationType {
            get { return outgoingMailAuthenticationType; }
            set {
                CheckPropertyChanged<EmailAuthenticationType>("OutgoingMailAuthenticationType", ref this.outgoingMailAuthenticationType, ref value);
            }
        }
        public bool OutgoingPasswordSameAsIncoming {
            get { return outgoingPasswordSameAsIncoming; }
            set {
                CheckPropertyChanged<bool>("OutgoingPasswordSameAsIncoming", ref this.outgoingPasswordSameAsIncoming, ref value);
                // Clears the outgoing password on every assignment, even if the flag did not
                // change and even when it becomes false. Any outgoing password must therefore be
                // set after this property.
                this.OutgoingMailPassword = "";
            }
        }

        public bool OutgoingMailUseSSL {
            get { return outgoingMailUseSSL; }
            set {
                CheckPropertyChanged<bool>("OutgoingMailUseSSL", ref this.outgoingMailUseSSL, ref value);
                // Always resets the outgoing port to DefaultOutgoingPort, which is 587 for both
                // flag values, overwriting a custom port. OutgoingMailServerPort must be set after
                // this flag.
                OutgoingMailServerPort = DefaultOutgoingPort(OutgoingMailUseSSL);
            }
        }

        public bool PreventAppSheet {
            get { return preventAppSheet; }
            set { CheckPropertyChanged<bool>("PreventAppSheet", ref this.preventAppSheet, ref value); }
        }

        public bool PreventMove {
            get { return preventMove; }
            set { CheckPropertyChanged<bool>("PreventMove", ref this.preventMove, ref value); }
        }

        public bool PreventRecentsSyncing {
            get { return preventRecentsSyncing; }
            set { CheckPropertyChanged<bool>("PreventRecentsSyncing", ref this.preventRecentsSyncing, ref value); }
        }

        public bool SMIMEEnabled {
            get { return sMIMEEnabled; }
            set { CheckPropertyChanged<bool>("SMIMEEnabled", ref this.sMIMEEnabled, ref value); }
        }

        public Guid SMIMEEncryptionCertificateUUID {
            get { return sMIMEEncryptionCertificateUUID; }
            set { CheckPropertyChanged<Guid>("SMIMEEncryptionCertificateUUID", ref this.sMIMEEncryptionCertificateUUID, ref value); }
        }

        public Guid SMIMESigningCertificateUUID {
            get { return sMIMESigningCertificateUUID; }
            set { CheckPropertyChanged<Guid>("SMIMESigningCertificateUUID", ref this.sMIMESigningCertificateUUID, ref value); }
        }

        public override string IdentifierSuffix {
            get { return "email"; }
        }

        public EmailPayload()
            : base() {
            // Start from a template dictionary to give some reasonable defaults.
            IDictionary<object, object> payloadDictionary = GetResourcePlistNamed(TemplatePlistName);
            // The template supplies starting values for the keys InitializeWithDictionary reads.
            // Keys missing from it fall back to the defaults passed to the StringForKey,
            // BooleanForKey and IntForKey calls.
            InitializeWithDictionary(payloadDictionary);
            // Assigned after initialization so the localized default replaces whatever description
            // the template held. Going through the setter also lets validateAccountDescription
            // update InvalidPropertyNames for this string.
            AccountDescription = StringResources.EmailDefaultDescription;
        }

        public EmailPayload(IDictionary<object, object> dict)
            : base(dict) {
            // This is called explicitly here, and it begins with base.InitializeWithDictionary, so
            // the base class keys are read before the email keys.
            InitializeWithDictionary(dict);
        }

        /// <summary>
        /// Declared without override, so it hides the base method rather than replacing it. It runs
        /// only when called through an EmailPayload reference, as both constructors do.
        /// </summary>
        protected void InitializeWithDictionary(IDictionary<object, object> dict) {
            base.InitializeWithDictionary(dict);

            // The empty default sends a missing key to the warning branch, which keeps the current
            // AccountType.
            String accountType = StringForKey(dict, kMCEmailAccountType, "");
            // HOnestly we should probably throw an exception on wierd values here, but
            // we're going to warn and proceed with the default instead, sigh
            if (accountType == kMCEmailAccountTypeIMAP) {
                AccountType = EmailAccountType.PHBEmailAccountIMAPType;
            } else if (accountType == kMCEmailAccountTypePOP) {
                AccountType = EmailAccountType.PHBEmailAccountPOPType;
            } else {
                // This only logs. AccountType keeps its previous value, either the IMAP field
                // default or whatever the template set.
                ConfigKitSettings.Log.Warn("I don't know what to do with an account of type: " + accountType);
            }
            // Note please: to give our UI a consistent interacting with this variable now, we need to properly set the
            // incoming port based on the loaded information instead of setting it directly
            IncomingMailUseSSL = BooleanForKey(dict, kMCEmailIncomingServerUseSSL, false);
            // Like the incoming flag above, this setter resets its port, which is why both SSL
            // flags are read before either port. The account type is also settled before them, so
            // the incoming default uses the right protocol.
            OutgoingMailUseSSL = BooleanForKey(dict, kMCEmailOutgoingServerUseSSL, false);

            // These four setters have no side effects, so their order relative to each other does
            // not matter.
            PreventAppSheet = BooleanForKey(dict, kMCEmailPreventAppSheet, false);
            PreventMove = BooleanForKey(dict, kMCEmailPreventMove, false);
            PreventRecentsSyncing = BooleanForKey(dict, kMCEmailPreventRecentsSyncing, false);
            SMIMEEnabled = BooleanForKey(dict, kMCEmailSMIMEEnabled, false);

            // A missing key and an empty string both give Guid.Empty. Any other text goes to the
            // Guid constructor, which throws FormatException for a string that is not a valid GUID
            // and so aborts the load.
            if (dict.ContainsKey(kMCEmailSMIMEEncryptionCertificateUUID)) {
                String certString = StringForKey(dict, kMCEmailSMIMEEncryptionCertificateUUID, "");
                if (certString.Length == 0) {
                    this.SMIMEEncryptionCertificateUUID = Guid.Empty;
                } else {
                    this.SMIMEEncryptionCertificateUUID = new Guid(certString);
                }
            } else {
                this.SMIMEEncryptionCertificateUUID = Guid.Empty;
            }

            // The signing certificate is handled the same way as the encryption certificate above.
            if (dict.ContainsKey(kMCEmailSMIMESigningCertificateUUID)) {
                String certString = StringForKey(dict, kMCEmailSMIMESigningCertificateUUID, "");
                if (certString.Length == 0) {
                    this.SMIMESigningCertificateUUID = Guid.Empty;
                } else {
                    this.SMIMESigningCertificateUUID = new Guid(certString);
                }
            } else {
                this.SMIMESigningCertificateUUID = Guid.Empty;
            }

            // Defaults are computed after the type and SSL flags are final, so a dictionary
            // without port keys gets the matching protocol default. For example, POP with SSL
            // gives 995 incoming and 587 outgoing.
            int defaultInPort = DefaultIncomingPort(AccountType, IncomingMailUseSSL);
            int defaultOutPort = DefaultOutgoingPort(OutgoingMailUseSSL);

            // Incoming
            AccountDescription = StringForKey(dict, kMCMailEmailAccountDescription, "");
            OwnerName = StringForKey(dict, kMCEmailAccountName, "");
            EmailAddress = StringForKey(dict, kMCEmailAddress, "");
            // A missing or empty host name is stored as "" and marks the incoming server invalid
            // through validateIncomingMailServer.
            IncomingMailServerName = StringForKey(dict, kMCEmailIncomingServerHostName, "");
            // Read after IncomingMailUseSSL so the loaded port survives. Assigning the SSL flag
            // afterwards would replace it with the default.
            IncomingMailServerPort = IntForKey(dict, kMCEmailIncomingServerHostPort, defaultInPort);
            IncomingMailUsername = StringForKey(dict, kMCEmailIncomingServerUserName, "");
            IncomingMailIMAPPrefix = StringForKey(dict, kMCEmailIncomingServerIMAPPathPrefix, "");
            IncomingMailPassword = StringForKey(dict, kMCEmailIncomingPassword, "");
            // A missing key defaults to no authentication. An unknown string is only logged and
            // leaves the previous IncomingMailAuthenticationType in place.
            String inAuthType = StringForKey(dict, kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationNone);
            if (inAuthType == kMCEmailServerAuthenticationNone) {
                IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationNoneType;
            } else if (inAuthType == kMCEmailServerAuthenticationPassword) {
                IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationPasswordType;
            } else if (inAuthType == kMCEmailServerAuthenticationCRAMMD5) {
                IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationCRAMMD5Type;
            } else if (inAuthType == kMCEmailServerAuthenticationNTLM) {
                IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationNTLMType;
            } else if (inAuthType == kMCEmailServerAuthenticationHTTPMD5) {
                IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationHTTPMD5Type;
            } else {
                ConfigKitSettings.Log.Warn("I don't know what to do with an incoming authorization of type: " + inAuthType);
            }

            // Outgoing
            OutgoingMailServerName = StringForKey(dict, kMCEmailOutgoingServerHostName, "");
            // As on the incoming side, this must follow OutgoingMailUseSSL, whose setter would
            // otherwise reset it to 587.
            OutgoingMailServerPort = IntForKey(dict, kMCEmailOutgoingServerHostPort, defaultOutPort);
            OutgoingMailUsername = StringForKey(dict, kMCEmailOutgoingServerUserName, "");
            // This must come before the outgoing password is read, because its setter clears
            // OutgoingMailPassword.
            OutgoingPasswordSameAsIncoming = BooleanForKey(dict, kMCEmailOutgoingServerUsesIncomingPassword, false);
            OutgoingMailPassword = StringForKey(dict, kMCEmailOutgoingPassword, "");
            String outAuthType = StringForKey(dict, kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationNone);
            if (outAuthType == kMCEmailServerAuthenticationNone) {
                OutgoingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationNoneType;
            } else if (outAuthType == kMCEmailServerAuthenticationPassword) {
                OutgoingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationPasswordType;
            } else if (outAuthType == kMCEmailServerAuthenticationCRAMMD5) {
                OutgoingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationCRAMMD5Type;
            } else if (outAuthType == kMCEmailServerAuthenticationNTLM) {
                OutgoingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationNTLMType;
            } else if (outAuthType == kMCEmailServerAuthenticationHTTPMD5) {
                OutgoingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationHTTPMD5Type;
            } else {
                // An unknown outgoing authentication string is logged and ignored, leaving the
                // previous OutgoingMailAuthenticationType.
                ConfigKitSettings.Log.Warn("I don't know what to do with an outgoing authorization of type: " + outAuthType);
            }
        }

        /// <summary>
        /// Extends the base dictionary with every email key using Add. An empty username or host
        /// name is still written, while empty optional strings are left out.
        /// </summary>
        public override IDictionary<object, object> ToDictionary() {
            var dict = base.ToDictionary();

            // Description and display name are removed before being re-added because
            // IDictionary.Add throws ArgumentException when the key already exists.
            if (dict.ContainsKey(kPayloadDescription)) {
                dict.Remove(kPayloadDescription);
            }
            // The description is always this fixed text, replacing whatever the base dictionary
            // held.
            dict.Add(kPayloadDescription, "Configures email account.");

            // This payload type identifier is added without a prior removal, unlike the two keys
            // around it.
            dict.Add(kPayloadType, "com.apple.mail.managed");

            // Incoming
            if (AccountType == EmailAccountType.PHBEmailAccountIMAPType) {
                dict.Add(kMCEmailAccountType, kMCEmailAccountTypeIMAP);
            } else if (AccountType == EmailAccountType.PHBEmailAccountPOPType) {
                dict.Add(kMCEmailAccountType, kMCEmailAccountTypePOP);
            }
            if (dict.ContainsKey(kPayloadDisplayName)) {
                dict.Remove(kPayloadDisplayName);
            }
            // The display name and the account description both come from AccountDescription, so
            // the two keys always carry the same text.
            dict.Add(kPayloadDisplayName, AccountDescription);
            dict.Add(kMCMailEmailAccountDescription, AccountDescription);
            // Owner name and address are optional: null or empty values produce no key. Host
            // names, by contrast, are always written, even when empty.
            if (OwnerName != null && OwnerName.Length > 0) {
                dict.Add(kMCEmailAccountName, OwnerName);
            }
            if (EmailAddress != null && EmailAddress.Length > 0) {
                dict.Add(kMCEmailAddress, EmailAddress);
            }
            dict.Add(kMCEmailIncomingServerHostName, IncomingMailServerName);
            dict.Add(kMCEmailIncomingServerHostPort, IncomingMailServerPort);
            // Usernames are written whenever they are non-null, so an empty username is still
            // saved as "".
            if (IncomingMailUsername != null) {
                dict.Add(kMCEmailIncomingServerUserName, IncomingMailUsername);
            }
            if (IncomingMailIMAPPrefix != null && IncomingMailIMAPPrefix.Length > 0) {
                dict.Add(kMCEmailIncomingServerIMAPPathPrefix, IncomingMailIMAPPrefix);
            }
            // Yep, fighting the constants set but just in case
            if (IncomingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationNoneType) {
                // An IncomingMailAuthenticationType outside these five members writes no
                // authentication key at all. The outgoing chain below behaves the same way.
                dict.Add(kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationNone);
            } else if (IncomingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationPasswordType) {
                dict.Add(kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationPassword);
            } else if (IncomingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationCRAMMD5Type) {
                dict.Add(kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationCRAMMD5);
            } else if (IncomingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationNTLMType) {
                dict.Add(kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationNTLM);
            } else if (IncomingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationHTTPMD5Type) {
                dict.Add(kMCEmailIncomingServerAuthentication, kMCEmailServerAuthenticationHTTPMD5);
            }
            dict.Add(kMCEmailIncomingServerUseSSL, IncomingMailUseSSL);
            // Reads the field rather than the property. The password is saved only when non-empty,
            // so a cleared password disappears from the output.
            if (incomingMailPassword != null && incomingMailPassword.Length > 0) {
                dict.Add(kMCEmailIncomingPassword, incomingMailPassword);
            }

            // Outgoing
            dict.Add(kMCEmailOutgoingServerHostName, OutgoingMailServerName);
            dict.Add(kMCEmailOutgoingServerHostPort, OutgoingMailServerPort);
            if (OutgoingMailUsername != null) {
                dict.Add(kMCEmailOutgoingServerUserName, OutgoingMailUsername);
            }

            // Yep, fighting the constants set but just in case
            if (OutgoingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationNoneType) {
                dict.Add(kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationNone);
            } else if (OutgoingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationPasswordType) {
                dict.Add(kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationPassword);
            } else if (OutgoingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationCRAMMD5Type) {
                dict.Add(kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationCRAMMD5);
            } else if (OutgoingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationNTLMType) {
                dict.Add(kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationNTLM);
            } else if (OutgoingMailAuthenticationType == EmailAuthenticationType.PHBEmailAuthenticationHTTPMD5Type) {
                dict.Add(kMCEmailOutgoingServerAuthentication, kMCEmailServerAuthenticationHTTPMD5);
            }
            // The outgoing password is likewise omitted when empty, which is the state the
            // OutgoingPasswordSameAsIncoming setter leaves it in.
            if (outgoingMailPassword != null && outgoingMailPassword.Length > 0) {
                dict.Add(kMCEmailOutgoingPassword, outgoingMailPassword);
            }
            dict.Add(kMCEmailOutgoingServerUseSSL, OutgoingMailUseSSL);
            // The shared-password flag is always written, whether true or false.
            dict.Add(kMCEmailOutgoingServerUsesIncomingPassword, OutgoingPasswordSameAsIncoming);

            dict.Add(kMCEmailPreventAppSheet, PreventAppSheet);
            dict.Add(kMCEmailPreventMove, PreventMove);
            dict.Add(kMCEmailPreventRecentsSyncing, PreventRecentsSyncing);
            dict.Add(kMCEmailSMIMEEnabled, SMIMEEnabled);
            // Certificate UUIDs are written only while S/MIME is enabled and a certificate is
            // chosen, in uppercase form such as "1234ABCD-0000-1111-2222-333344445555". Disabling
            // S/MIME drops them from the output but keeps them in the object.
            if (SMIMEEnabled && SMIMESigningCertificateUUID != Guid.Empty) {
                dict.Add(kMCEmailSMIMESigningCertificateUUID, SMIMESigningCertificateUUID.ToString().ToUpper());
            }
            if (SMIMEEnabled && SMIMEEncryptionCertificateUUID != Guid.Empty) {
                dict.Add(kMCEmailSMIMEEncryptionCertificateUUID, SMIMEEncryptionCertificateUUID.ToString().ToUpper());
            }
            return dict;
        }

        /// <summary>
        /// Builds a tab-indented, multi-line summary directly from the fields. Passwords,
        /// authentication types and the outgoing username are left out, and certificate UUIDs
        /// appear only when S/MIME is on.
        /// </summary>
        public override string ToString() {
            String text = base.ToString();
            text += "\n\tAccount Description: " + accountDescription;
            text += "\n\tOwner Name: " + ownerName;
            text += "\n\tEmail Address: " + emailAddress;
            text += "\n\tIncoming Mail Server:";
            text += "\n\t\tName: " + incomingMailServerName;
            text += "\n\t\tPort: " + incomingMailServerPort;
            text += "\n\t\tUsername: " + incomingMailUsername;
            text += "\n\t\tIMAP Prefix: " + incomingMailIMAPPrefix;
            text += "\n\t\tSSL: " + incomingMailUseSSL.ToString();
            text += "\n\t\tPrevent moving messages out of account: " + preventMove.ToString();
            text += "\n";
            text += "\n\tOutgoing Mail Server:";
            text += "\n\t\tName: " + outgoingMailServerName;
            text += "\n\t\tPort: " + outgoingMailServerPort;
            text += "\n\t\tSSL: " + outgoingMailUseSSL.ToString();
            text += "\n\t\tUses same password as incoming: " + outgoingPasswordSameAsIncoming.ToString();
            text += "\n\t\tPrevent sending messages from other account: " + preventAppSheet.ToString();
            text += "\n\t\tExclude this account from address recents syncing: " + preventRecentsSyncing.ToString();
            text += "\n\t\tS/MIME: " + sMIMEEnabled.ToString();
            if (sMIMEEnabled) {
                text += "\n\t\t\tEncryption certificate: " + this.sMIMEEncryptionCertificateUUID;
                text += "\n\t\t\tSigning certificate: " + this.sMIMESigningCertificateUUID;
            }
            return text;
        }

        /// <summary>
        /// Two payloads are equal only when their ToDictionary output serializes to exactly the
        /// same XML string. Anything ToDictionary omits, such as empty passwords or certificate
        /// UUIDs while S/MIME is off, therefore does not affect equality. A null or
        /// non-EmailPayload argument gives false, though this object is still serialized first.
        /// </summary>
        public override bool Equals(Object obj) {
            IDictionary<object, object> myDict = this.ToDictionary();
            string myString = CFConverter.XMLStringFromManagedPropertyList(myDict);

            EmailPayload ep = obj as EmailPayload;
            if (ep != null) {
                IDictionary<object, object> objDict = ep.ToDictionary();
                string objString = CFConverter.XMLStringFromManagedPropertyList(objDict);
                return (myString).Equals(objString);
            } else {
                return false;
            }
        }

        /// <summary>
        /// POP gives 110, or 995 with SSL, and IMAP gives 143, or 993 with SSL. Any other account
        /// type gives 0, which the AccountType setter treats as an unset port.
        /// </summary>
        private int DefaultIncomingPort(EmailAccountType accountType, bool usesSSL) {
            int port = 0;
            if (accountType == EmailAccountType.PHBEmailAccountPOPType) {
                if (usesSSL) {
                    port = kDefaultPOPOnSSLPort;
                } else {
                    port = kDefaultPOPPort;
                }
            } else if (accountType == EmailAccountType.PHBEmailAccountIMAPType) {
                if (usesSSL) {
                    port = kDefaultIMAPOnSSLPort;
                } else {
                    port = kDefaultIMAPPort;
                }
            }
            return port;
        }

        /// <summary>
        /// Chooses between the two SMTP constants by the SSL flag. Both equal 587, so the result is
        /// 587 for either input.
        /// </summary>
        private int DefaultOutgoingPort(bool usesSSL) {
            int port = 0;
            if (usesSSL) {
                port = kDefaultSMTPOnSSLPort;
            } else {
                port = kDefaultSMTPPort;
            }
            return port;
        }
    }
}
