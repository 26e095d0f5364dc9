/*
 * Maps between property-list dictionaries and editable properties for two kinds of account
 * payload: Exchange ActiveSync and subscribed calendar. Each payload is built either from an
 * embedded template plist or from a dictionary it is given. Both ways run the base initialization
 * and then the class's own InitializeWithDictionary, which reads each key through a typed helper
 * with a default and assigns it through the property setter, so host validation also runs on load.
 * ToDictionary goes the other way: it starts from the base dictionary, replaces the fixed
 * description text and adds each field. Equals compares the XML text of the two ToDictionary
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Windows;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Windows.Threading;
using Com.Apple.CoreFoundation;
using System.Net.Cache;

namespace Com.Apple.DTConfigKit
{
	public class ExchangePayload : Payload
	{
		/// <summary>
		/// Dictionary keys shared by InitializeWithDictionary for reading and ToDictionary for
		/// writing; the recents-syncing flag is stored under "disableMailRecentsSyncing".
		/// </summary>
		public static string kEASUseSSL = "SSL";
		public static string kEASPreventAppSheet = "PreventAppSheet";
		public static string kEASPreventMove = "PreventMove";
		public static string kEASPreventRecentsSyncing = "disableMailRecentsSyncing";
		public static string kEASHostName = "Host";
		public static string kEASAccountUserName = "UserName";
		public static string kEASAccountCertificate = "Certificate";
		public static string kEASAccountCertificateName = "CertificateName";
		public static string kEASAccountEmailAddress = "EmailAddress";
		public static string kEASAccountCertificatePassword = "CertificatePassword";
		public static string kEASMailNumberOfPastDaysToSync = "MailNumberOfPastDaysToSync";
		public static string kEASPassword = "Password";
		public static string kEASSMIMEEnabled = "SMIMEEnabled";
		public static string kEASSMIMEEncryptionCertificateUUID = "SMIMEEncryptionCertificateUUID";
		public static string kEASSMIMESigningCertificateUUID = "SMIMESigningCertificateUUID";

		/// <summary>
		/// Manifest resource name of the template plist that the parameterless constructor loads
		/// through GetResourcePlistNamed.
		/// </summary>
		static string TemplatePlistName = @"Com.Apple.DTConfigKit.Resources.PHBExchangeContentTemplate.plist";

		public ExchangeMailDaysToSync MailDaysToSync
		{
			get { return mailDaysToSync; }
			set { CheckPropertyChanged<ExchangeMailDaysToSync>("MailDaysToSync", ref mailDaysToSync, ref value); }
		}

		public string Domain
		{
			get { return domain; }
			set { CheckPropertyChanged<string>("Domain", ref domain, ref value); }
		}

		public string UserName
		{
			get { return userName; }
			set { CheckPropertyChanged<string>("UserName", ref userName, ref value); }
		}

		public string Password
		{
			get { return password; }
			set { CheckPropertyChanged<string>("Password", ref password, ref value); }
		}

		public string Host
		{
			get { return host; }
			set
			{
				// Validation only records an empty or null host in InvalidPropertyNames; the value
				// is stored either way.
				validateHostName(ref value);
				CheckPropertyChanged<string>("Host", ref host, ref value);
			}
		}

		public string EmailAddress
		{
			get { return emailAddress; }
			set { CheckPropertyChanged<string>("EmailAddress", ref emailAddress, ref value); }
		}

		public bool PreventAppSheet
		{
			get { return preventAppSheet; }
			set { CheckPropertyChanged<bool>("PreventAppSheet", ref preventAppSheet, ref value); }
		}

		public bool PreventMove
		{
			get { return preventMove; }
			set { CheckPropertyChanged<bool>("PreventMove", ref preventMove, ref value); }
		}

		public bool PreventRecentsSyncing
		{
			get { return preventRecentsSyncing; }
			set { CheckPropertyChanged<bool>("PreventRecentsSyncing", ref preventRecentsSyncing, ref value); }
		}

		public bool UseSSL
		{
			get { return useSSL; }
			set { CheckPropertyChanged<bool>("UseSSL", ref useSSL, ref value); }
		}

		public Guid IdentityCertificateUUID
		{
			get { return identityCertificateUUID; }
			set { CheckPropertyChanged<Guid>("IdentityCertificateUUID", ref identityCertificateUUID, ref value); }
		}

		public bool AuthCertCompatibility
		{
			get { return authCertCompatibility; }
			set { CheckPropertyChanged<bool>("AuthCertCompatibility", ref authCertCompatibility, ref value); }
		}

		public bool SMIMEEnabled
		{
			get { return sMIMEEnabled; }
			set { CheckPropertyChanged<bool>("SMIMEEnabled", ref sMIMEEnabled, ref value); }
		}

		public Guid SMIMEEncryptionCertificateUUID
		{
			get { return sMIMEEncryptionCertificateUUID; }
			set { CheckPropertyChanged<Guid>("SMIMEEncryptionCertificateUUID", ref sMIMEEncryptionCertificateUUID, ref value); }
		}

		public Guid SMIMESigningCertificateUUID
		{
			get { return sMIMESigningCertificateUUID; }
			set { CheckPropertyChanged<Guid>("SMIMESigningCertificateUUID", ref sMIMESigningCertificateUUID, ref value); }
		}

		public bool IncludeIdentityPassphrase
		{
			get { return mIncludeIdentityPassphrase; }
			set { CheckPropertyChanged<bool>("IncludeIdentityPassphrase", ref mIncludeIdentityPassphrase, ref value); }
		}

		public byte[] IdentityData
		{
			get { return identityData; }
			set { CheckPropertyChanged<byte[]>("IdentityData", ref identityData, ref value); }
		}

		public X509Certificate2 Identity
		{
			get {
				// Builds the certificate lazily on the first read that has raw IdentityData; after
				// that the cached instance is returned and IdentityData is not read again until
				// Identity is cleared.
				if (this.identity == null && IdentityData != null)
				{
					try
					{
						if (this.IdentityPassword == null) {	// show ask password dialog until user cancel or enter correct password
							while (true)
							{
								// Reading this getter can block on a modal prompt. A wrong
								// password shows a message box and then asks again; cancelling
								// leaves identity null, so the next read prompts again.
								string password = ConfigKitSettings.PasswordPrompt(true, StringResources.PasswordDialogTitle);
								if (password == null) // user cancel
									break;
								
								try {
									// X509Certificate2 throws CryptographicException when the
									// password does not open the PKCS#12 data, which is caught
									// just below so the loop asks again.
									this.identity = new X509Certificate2(IdentityData, password);
									break;
								}
								catch (CryptographicException) {
									MessageBox.Show(StringResources.InvalidPasswordMessage, StringResources.InvalidPasswordCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
								}
							}
						}
						else
							this.identity = new X509Certificate2(IdentityData, this.IdentityPassword);
					}
					catch (Exception e)
					{
						// Reached by any failure on the stored-password path, including a wrong
						// stored password, and by non-cryptographic failures while prompting. The
						// getter then returns null.
						ConfigKitSettings.Log.ErrorException("iPCU was not able to create a certificate from the included data.", e);
					}
				}
				return identity;
			}
			set {
				CheckPropertyChanged<X509Certificate2>("Identity", ref identity, ref value);
			}
		}

		public string IdentityName
		{
			get { return mIdentityName; }
			set { CheckPropertyChanged<string>("IdentityName", ref mIdentityName, ref value); }
		}

		public string IdentityPassword
		{
			get { return identityPassword; }
			set { CheckPropertyChanged<string>("IdentityPassword", ref identityPassword, ref value); }
		}

		public override string IdentifierSuffix
		{
		    // Suffix used by the base class when it forms this payload's identifier.
		    get { return @"eas"; }
		}

		/// <summary>
		/// Backing fields for the properties above; every setter routes through
		/// CheckPropertyChanged with the property's name.
		/// </summary>
		private ExchangeMailDaysToSync mailDaysToSync;
		private string userName, domain, host, password, emailAddress, mIdentityName;
		private bool useSSL, mIncludeIdentityPassphrase, preventAppSheet, preventMove, preventRecentsSyncing, sMIMEEnabled;
		private Guid sMIMEEncryptionCertificateUUID,  sMIMESigningCertificateUUID;
		private Guid identityCertificateUUID;
		private bool authCertCompatibility;
		private byte[] identityData;
		private string identityPassword;
		private X509Certificate2 identity;

		private string CombinedUsernameAndDomain
		{
			get {
				string username = string.Empty;
				if (Domain != null && Domain.Length > 0 && UserName != null && UserName.Length > 0)
				{
					username += Domain;
					username += @"\";
					username += UserName;
				} else if (UserName != null && UserName.Length > 0)
				{
					username += UserName;
				}
				return username;
			}
		}

		// <summary>
		// Create a new exchange payload from scratch
		// </summary>
		public ExchangePayload()
		{
			// The template gives defaults for every key read in InitializeWithDictionary.
			IDictionary<object, object> coreDictionary = GetResourcePlistNamed(ExchangePayload.TemplatePlistName);
			InitializeWithDictionary(coreDictionary);
			// Set after loading, so it overrides whatever the template's certificate-password key
			// implied.
			this.IncludeIdentityPassphrase = false;
		}

		// <summary>
		// Load the payload from a given dictionary
		// </summary>
		public ExchangePayload(IDictionary<object, object> coreDictionary)
			: base(coreDictionary)
		{
			InitializeWithDictionary(coreDictionary);
		}

		/// <summary>
		/// Declared with new, so it hides the base method instead of overriding it. Only calls made
		/// through ExchangePayload reach this version, which is why both constructors call it
		/// explicitly.
		/// </summary>
		protected new void InitializeWithDictionary(IDictionary<object, object> coreDictionary)
		{
			base.InitializeWithDictionary(coreDictionary);
			string fullusername = StringForKey(coreDictionary, kEASAccountUserName, "");

			// Splits at the first backslash only: "a\b\c" gives Domain "a" and UserName "b\c".
			// With no backslash, Domain keeps its earlier value.
			if (fullusername.Contains(@"\"))
			{
				int pos = fullusername.IndexOf(@"\");
				this.Domain = fullusername.Substring(0, pos);
				int startpos = pos + 1;
				int length = fullusername.Length - startpos;
				this.UserName = fullusername.Substring(startpos, length);
			} else {
				UserName = fullusername;
			}
			
			
			string uuidString = StringForKey(coreDictionary, Payload.kPayloadCertificateUUID, null);
			// A missing or empty UUID becomes Guid.Empty, which ToDictionary treats as "no
			// identity certificate". A malformed string makes new Guid throw FormatException out
			// of the constructor.
			if (uuidString == null || uuidString.Length == 0) {
				this.IdentityCertificateUUID = Guid.Empty;
			} else {
				this.IdentityCertificateUUID = new Guid(uuidString);
			}

			// IncludeIdentityPassphrase records only whether the password key was present, even if
			// its value is empty.
			this.IdentityPassword = StringForKey(coreDictionary, kEASAccountCertificatePassword, null);
			if (IdentityPassword == null) {
				IncludeIdentityPassphrase = false;
			} else {
				IncludeIdentityPassphrase = true;
			}
			
			// Embedded certificate bytes switch AuthCertCompatibility on. Without them the flag
			// keeps its earlier value, which is false on a new object.
			this.IdentityData = ByteArrayForKey(coreDictionary, kEASAccountCertificate, null);
			if(IdentityData != null)
    			AuthCertCompatibility = true;
    			
			this.IdentityName =	StringForKey(coreDictionary, kEASAccountCertificateName, null);
			this.EmailAddress = StringForKey(coreDictionary, kEASAccountEmailAddress, "");
			// Goes through the Host setter, so a missing host marks "Host" invalid as soon as the
			// payload loads.
			this.Host = StringForKey(coreDictionary, kEASHostName, "");
			this.Password = StringForKey(coreDictionary, kEASPassword, null);
			// A missing key falls back to Sync_Three_Days. The cast does not check that the stored
			// integer is a defined member of the enum.
			this.MailDaysToSync = (ExchangeMailDaysToSync)IntForKey(coreDictionary, kEASMailNumberOfPastDaysToSync, (int)ExchangeMailDaysToSync.Sync_Three_Days);
			this.UseSSL = BooleanForKey(coreDictionary, kEASUseSSL, false);
			this.PreventAppSheet = BooleanForKey(coreDictionary, kEASPreventAppSheet, false);
			this.PreventMove = BooleanForKey(coreDictionary, kEASPreventMove, false);
			this.PreventRecentsSyncing = BooleanForKey(coreDictionary, kEASPreventRecentsSyncing, false);
			this.SMIMEEnabled = BooleanForKey(coreDictionary, kEASSMIMEEnabled, false);
			string encryptionCertUUIDString = StringForKey(coreDictionary, kEASSMIMEEncryptionCertificateUUID, null);
			
			if(encryptionCertUUIDString == null || encryptionCertUUIDString.Length == 0) {
				this.SMIMEEncryptionCertificateUUID = Guid.Empty;
			} else {
				this.SMIMEEncryptionCertificateUUID = new Guid(encryptionCertUUIDString);
			}

			string signingCertUUIDString = StringForKey(coreDictionary, kEASSMIMESigningCertificateUUID, null);
			
			if(signingCertUUIDString == null || signingCertUUIDString.Length == 0) {
				this.SMIMESigningCertificateUUID = Guid.Empty;
			} else {
				this.SMIMESigningCertificateUUID = new Guid(signingCertUUIDString);
			}
		}

		// <summary>
		// Format this payload as a dictionary so that it can be saved
		// as part of a file or used as a command dictionary.
		// </summary>
		public override IDictionary<object, object> ToDictionary()
		{
			IDictionary<object, object> dictionary = base.ToDictionary();
			
			// Removed first because IDictionary.Add throws on an existing key. The later Add calls
			// rely on the base dictionary not already holding the keys they write.
			if(dictionary.ContainsKey(kPayloadDescription)) {
				dictionary.Remove(kPayloadDescription);
			}
			
			dictionary.Add(kPayloadDescription, "Configures device for use with Microsoft Exchange ActiveSync services.");
			if (CombinedUsernameAndDomain.Length > 0)
			{
				dictionary.Add(kEASAccountUserName, CombinedUsernameAndDomain);
			}
			
			// EmailAddress must be non-null here; loading defaults it to an empty string.
			if (EmailAddress.Length > 0) {
				dictionary.Add(kEASAccountEmailAddress, EmailAddress);
			}
            // Host is always written, even when empty.
            dictionary.Add(kEASHostName, Host);
            if (Password != null && Password.Length > 0) {
    			dictionary.Add(kEASPassword, password);
            }
            
			dictionary.Add(kEASUseSSL, UseSSL);
			dictionary.Add(kEASPreventAppSheet, PreventAppSheet);
			dictionary.Add(kEASPreventMove, PreventMove);
			dictionary.Add(kEASPreventRecentsSyncing, PreventRecentsSyncing);
			
			// The certificate reference is written in uppercase, and only when an identity UUID is
			// set.
			if(IdentityCertificateUUID != Guid.Empty) {
				dictionary.Add(kPayloadCertificateUUID, IdentityCertificateUUID.ToString().ToUpper());
				if (AuthCertCompatibility) {
					// Needs ConfigurationProfile to be set. The loop takes the first identity
					// payload whose UUID matches; if none matches, nothing is embedded and the
					// flag stays as it is.
					foreach (Payload identity in this.ConfigurationProfile.AllIdentities) {
						if (identity.UUID == IdentityCertificateUUID) {
							if(identity is CertificatePayload) {
								CertificatePayload cert = (CertificatePayload)identity;
								dictionary.Add(kEASAccountCertificate, cert.Certificate.RawData);	// the ASN.1 representation of the certificate
								// The passphrase and the display name are each added only when
								// non-empty.
								if(cert.IdentityPassphrase != null && cert.IdentityPassphrase.Length > 0)
									dictionary.Add(kEASAccountCertificatePassword, cert.IdentityPassphrase);
								if(cert.DisplayName != null && cert.DisplayName.Length > 0)
									dictionary.Add(kEASAccountCertificateName, cert.DisplayName);
							} else {
								// A matching payload that is not a CertificatePayload turns
								// compatibility off during serialization, so this and every later
								// ToDictionary or Equals call skip embedding.
								AuthCertCompatibility = false;
							}
							
							break;
						}
					}
				}
			}

			// The S/MIME flag is always written. Each certificate UUID is written in uppercase
			// only when S/MIME is on and that UUID is not Guid.Empty.
			dictionary.Add(kEASSMIMEEnabled, SMIMEEnabled);
			if (SMIMEEnabled && SMIMESigningCertificateUUID != Guid.Empty)
				dictionary.Add(kEASSMIMESigningCertificateUUID, SMIMESigningCertificateUUID.ToString().ToUpper());
			if (SMIMEEnabled && SMIMEEncryptionCertificateUUID != Guid.Empty)
				dictionary.Add(kEASSMIMEEncryptionCertificateUUID, SMIMEEncryptionCertificateUUID.ToString().ToUpper());

			// The enum is stored as its underlying integer, the same form that IntForKey reads
			// back.
			dictionary.Add(kEASMailNumberOfPastDaysToSync, (int)MailDaysToSync);
			dictionary.Add(kPayloadType, @"com.apple.eas.account");
			return dictionary;
		}
        

		/// <summary>
		/// Adds "Host" to InvalidPropertyNames at most once for a null or empty value, and removes
		/// it otherwise. The ref value is not changed.
		/// </summary>
		private bool validateHostName(ref String value)
		{
			bool validates = false;
			
			if (value == null || value.Length == 0)
			{
				if (!InvalidPropertyNames.Contains("Host"))
					InvalidPropertyNames.Add("Host");
			} else {
				InvalidPropertyNames.Remove("Host");
				validates = true;
			}
			
			return validates;
		}

		/// <summary>
		/// Text for logging and debugging. It leaves out the account password, the certificate data
		/// and the passphrase.
		/// </summary>
		public override string ToString()
		{
			string result = base.ToString();
			result += "\n\tDomain: " + Domain;
			result += "\n\tUserName: " + UserName;
			result += "\n\tHost: " + Host;
			result += "\n\tEmail Address: " + EmailAddress;
			result += "\n\tPreventAppSheet: " + PreventAppSheet.ToString();
			result += "\n\tPreventMove: " + PreventMove.ToString();
			result += "\n\tExclude this account from address recents syncing: " + preventRecentsSyncing.ToString();
			result += "\n\tUseSSL: " + UseSSL.ToString();
			result += "\n\t\tS/MIME: " + sMIMEEnabled.ToString(); 
			if (sMIMEEnabled)
			{
				result += "\n\t\t\tEncryption certificate: " + sMIMEEncryptionCertificateUUID;
				result += "\n\t\t\tSigning certificate: " + sMIMESigningCertificateUUID;
			}
			result += "\n\tIdentity Certificate UUID: " + identityCertificateUUID;
			result += "\n\tIdentity Certificate Backwards Compatibility: " + authCertCompatibility.ToString();
			return result;
		}

		/// <summary>
		/// Two payloads are equal when their serialized XML strings match. Because ToDictionary
		/// runs on both, this needs ConfigurationProfile on each side and can turn off
		/// AuthCertCompatibility.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDictionary<object, object> dictionary = ToDictionary();
			string myString = CFConverter.XMLStringFromManagedPropertyList(dictionary);
			ExchangePayload payload = obj as ExchangePayload;
			if (payload != null) {
				IDictionary<object, object> otherDictionary = payload.ToDictionary();
				string otherString = CFConverter.XMLStringFromManagedPropertyList(otherDictionary);
				return myString.Equals(otherString);
			}
			return false;
		}
	}

	public class CalSubPayload : Payload {
		/// <summary>
		/// Manifest resource name of the template plist that the parameterless CalSubPayload
		/// constructor loads.
		/// </summary>
		static string TemplatePlistName = @"Com.Apple.DTConfigKit.Resources.PHBCalSubContentTemplate.plist";
		// Payload type for subscribed calendar
		public static string kCalSubPayloadType				= @"com.apple.subscribedcalendar.account";
		// Subscribed calendar keys
		static string kMCCalSubAccountDescription			= @"SubCalAccountDescription";
		/// <summary>
		/// Dictionary keys for the subscribed calendar fields, used both when reading and when
		/// writing.
		/// </summary>
		static string kMCCalSubHostName						= @"SubCalAccountHostName";
		static string kMCCalSubAccountUsername				= @"SubCalAccountUsername";
		static string kMCCalSubAccountPassword				= @"SubCalAccountPassword";
		static string kMCCalSubUseSSL						= @"SubCalAccountUseSSL";

		// description is shown to the user
		public string Description
		{
			get { return mDescription; }
			set { CheckPropertyChanged("Description", ref mDescription, ref value); }
		}

		// Hostname pointing to the Calendar Server, requires to be entered for validation
		public string Hostname
		{
			get { return mHostname; }
			set 
			{
				// Records an empty or null hostname in InvalidPropertyNames; the value is still
				// stored.
				validateHostname(ref value);
				CheckPropertyChanged("Hostname", ref mHostname, ref value); 
			}
		}

		// AccountUsername  to be used for account authentication (optional)
		public string Username
		{
			get { return mUsername; }
			set { CheckPropertyChanged("Username", ref mUsername, ref value); }
		}

		// AccountPassword to be used for account authentication (optional)
		public string Password
		{
			get { return mPassword; }
			set { CheckPropertyChanged("Password", ref mPassword, ref value); }
		}

		// UseSSL selects the encrypted connection to the calendar server
		public bool UseSSL
		{
			get { return mUseSSL; }
			set { CheckPropertyChanged("UseSSL", ref mUseSSL, ref value); }
		}

		public override string IdentifierSuffix
		{
		    // Suffix used by the base class when it forms this payload's identifier.
		    get { return @"calsub"; }
		}

		private string mDescription, mHostname, mUsername, mPassword;
		private bool mUseSSL;

		// <summary>
		// Create a new calendar subscription payload from scratch
		// </summary>
		public CalSubPayload() 
		{
			// Same construction pattern as ExchangePayload: the template supplies the defaults,
			// then this class reads its own keys.
			IDictionary<object, object> coreDictionary = GetResourcePlistNamed(TemplatePlistName);
			InitializeWithDictionary(coreDictionary);
		}

		// <summary>
		// Load the payload from a given dictionary
		// </summary>
		public CalSubPayload(IDictionary<object, object> coreDictionary)
			: base(coreDictionary)
		{
			InitializeWithDictionary(coreDictionary);
		}

		/// <summary>
		/// Hides the base method with new, so the constructors call it explicitly. Missing string
		/// keys default to an empty string, never null.
		/// </summary>
		public new void InitializeWithDictionary(IDictionary<object, object> coreDictionary)
		{
			base.InitializeWithDictionary(coreDictionary);
			// Assignments go through the setters, so a missing hostname marks "Hostname" invalid
			// on load.
			this.Description = StringForKey(coreDictionary, kMCCalSubAccountDescription, "");
			this.Hostname = StringForKey(coreDictionary, kMCCalSubHostName, "");
			this.Username = StringForKey(coreDictionary, kMCCalSubAccountUsername, "");
			this.Password = StringForKey(coreDictionary, kMCCalSubAccountPassword, "");
			this.UseSSL = BooleanForKey(coreDictionary, kMCCalSubUseSSL, false);
		}

		// <summary>
		// Format this payload as a dictionary so that it can be saved
		// as part of a file or used as a command dictionary.
		// </summary>
		public override IDictionary<object, object> ToDictionary()
		{		
			IDictionary<object, object> dictionary = base.ToDictionary();
			
			// Display name and description are removed and re-added with fixed text, because Add
			// throws on an existing key. A Description of "Team" gives "Subscribed Calendar
			// (Team)".
			if(dictionary.ContainsKey(kPayloadDisplayName)) {
				dictionary.Remove(kPayloadDisplayName);
			}
			
			dictionary.Add(kPayloadDisplayName, "Subscribed Calendar (" + this.Description + ")");
			
			if(dictionary.ContainsKey(kPayloadDescription)) {
				dictionary.Remove(kPayloadDescription);
			}
			
			dictionary.Add(kPayloadDescription, "Configures Calendar Subscription.");

			// Every field is written unconditionally, including an empty username and password.
			// This differs from ExchangePayload, which leaves empty credentials out.
			dictionary.Add(kPayloadType, kCalSubPayloadType);
			dictionary.Add(kMCCalSubAccountDescription, Description);
			dictionary.Add(kMCCalSubHostName, Hostname);
			dictionary.Add(kMCCalSubAccountUsername, Username);
			dictionary.Add(kMCCalSubAccountPassword, Password);
			dictionary.Add(kMCCalSubUseSSL, UseSSL);
			
			return dictionary;
		}

		/// <summary>
		/// Equality is by serialized XML of both ToDictionary results; any object that is not a
		/// CalSubPayload compares false.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDictionary<object, object> dictionary = ToDictionary();
			string myString = CFConverter.XMLStringFromManagedPropertyList(dictionary);
			CalSubPayload payload = obj as CalSubPayload;
			if (payload != null) {
				IDictionary<object, object> otherDictionary = payload.ToDictionary();
				string otherString = CFConverter.XMLStringFromManagedPropertyList(otherDictionary);
				return myString.Equals(otherString);
			}
			return false;
		}

		/// <summary>
		/// Same rule as the Exchange host check under the name "Hostname": added at most once when
		/// empty, removed otherwise.
		/// </summary>
		private bool validateHostname(ref String value)
		{
			bool validates = false;
			
			if (value == null || value.Length == 0)
			{
				if (!InvalidPropertyNames.Contains("Hostname"))
					InvalidPropertyNames.Add("Hostname");
			} else {
				InvalidPropertyNames.Remove("Hostname");
				validates = true;
			}
			
			return validates;
		}
	}
}
