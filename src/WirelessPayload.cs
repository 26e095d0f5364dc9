/*
 * Models a wireless network payload, together with enums for encryption mode, EAP method and proxy
 * mode. InitializeWithDictionary loads the settings through the property setters, so the SSID and
 * proxy server validators run. It combines the stored encryption string with the presence of an
 * EAP sub-dictionary to choose a personal or enterprise enum value, wraps that sub-dictionary in
 * WirelessEAPContent, and removes both of those keys from the caller's dictionary. Only after that
 * does it subscribe to PropertyChanged, so later edits mark the owning profile dirty. ToDictionary
 * reverses the mapping: personal and enterprise collapse to one string, EAP data is written only
 * for enterprise types, and proxy keys depend on the proxy mode.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ComponentModel;
namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// The first four members are personal modes and the last three are enterprise modes. The
	/// stored plist string is the same for both groups; only the presence of EAP configuration
	/// tells them apart.
	/// </summary>
	public enum WirelessEncryptionType
	{
		WirelessEncryptionNoneType,
		WirelessEncryptionWEPType,
		WirelessEncryptionWPAType,
		WirelessEncryptionAnyPersonalType,
		
		WirelessEncryptionWEPEnterpriseType,
		WirelessEncryptionWPAEnterpriseType,
		WirelessEncryptionAnyEnterpriseType,
	}
	
	public enum WirelessEAPType
	{
		// The values here are the EAP method type numbers.
		WirelessEAPTLSType = 13,
		WirelessEAPLEAPType = 17,
		WirelessEAPTTLSType = 21,
		WirelessEAPPEAPType = 25,
		WirelessEAPFastType = 43,
		WirelessEAPSIMType = 18
	}
	
	/// <summary>
	/// These members correspond to the stored proxy type strings "None", "Manual" and "Auto".
	/// </summary>
	public enum WirelessProxyType
	{
		WirelessProxyNone,
		WirelessProxyManual,
		WirelessProxyAutomatic
	}
	
	/// <summary>
	/// Payload targeted for wireless connectivity.
	/// </summary>
	public class WirelessPayload : Payload
	{
		public static String kSSIDKey = "SSID_STR";
		public static String kHiddenNetworkKey = "HIDDEN_NETWORK";
		public static String kAutoJoinKey = "AutoJoin";
		public static String kEAPClientConfigurationKey = "EAPClientConfiguration";
		public static String kEncryptionTypeKey = "EncryptionType";
		public static String kPasswordKey = "Password";
		
		public static String PHBWirelessEncryptionNoneString = "None";
		public static String PHBWirelessEncryptionWEPString = "WEP";
		public static String PHBWirelessEncryptionWPAString = "WPA";
		public static String PHBWirelessEncryptionAnyString = "Any";
		static String TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBWirelessContentTemplate.plist";
		
		/// <summary>
		/// This uses exact, case-sensitive string equality. For example, "WPA" with EAP content
		/// gives WPAEnterprise, "WPA" without it gives WPAType, and "wpa", "None" or an unknown
		/// string gives NoneType.
		/// </summary>
		public static WirelessEncryptionType encryptionTypeForStringAndEAPContent(String encryptionTypeFromPlist, bool hasEAPContent)
		{
			WirelessEncryptionType encryptionType = WirelessEncryptionType.WirelessEncryptionNoneType;
			if (encryptionTypeFromPlist == PHBWirelessEncryptionWEPString)
			{
				encryptionType = hasEAPContent ? WirelessEncryptionType.WirelessEncryptionWEPEnterpriseType : WirelessEncryptionType.WirelessEncryptionWEPType;
			}
			else if (encryptionTypeFromPlist == PHBWirelessEncryptionWPAString)
			{
				encryptionType = hasEAPContent ? WirelessEncryptionType.WirelessEncryptionWPAEnterpriseType : WirelessEncryptionType.WirelessEncryptionWPAType;
			}
			else if (encryptionTypeFromPlist == PHBWirelessEncryptionAnyString)
			{
				encryptionType = hasEAPContent ? WirelessEncryptionType.WirelessEncryptionAnyEnterpriseType : WirelessEncryptionType.WirelessEncryptionAnyPersonalType;
			}
			return encryptionType;
		}
		
		/// <summary>
		/// This is the inverse of encryptionTypeForStringAndEAPContent, but lossy: each enterprise
		/// member maps to the same string as its personal counterpart. A value outside the enum
		/// falls through the switch and returns an empty string.
		/// </summary>
		public static String stringForWirelessEncryptionType(WirelessEncryptionType t)
		{
			String encryptionString = String.Empty;
			switch(t)
			{
			case WirelessEncryptionType.WirelessEncryptionNoneType:
				encryptionString = PHBWirelessEncryptionNoneString;
				break;

			case WirelessEncryptionType.WirelessEncryptionWEPType:
				encryptionString = PHBWirelessEncryptionWEPString;
				break;
			case WirelessEncryptionType.WirelessEncryptionWPAType:
				encryptionString = PHBWirelessEncryptionWPAString;
				break;
			case WirelessEncryptionType.WirelessEncryptionAnyPersonalType:
				encryptionString = PHBWirelessEncryptionAnyString;
				break;

			case WirelessEncryptionType.WirelessEncryptionWEPEnterpriseType:
				encryptionString = PHBWirelessEncryptionWEPString;
				break;
			case WirelessEncryptionType.WirelessEncryptionWPAEnterpriseType:
				encryptionString = PHBWirelessEncryptionWPAString;
				break;
			case WirelessEncryptionType.WirelessEncryptionAnyEnterpriseType:
				encryptionString = PHBWirelessEncryptionAnyString;
				break;
			}
			return encryptionString;
		}
		
		#region Identitity
		
		public override string IdentifierSuffix {
			get {
				return "wifi";
			}
		}
		#endregion
		
		#region Proxy
		/// <summary>
		/// These are the proxy keys and stored proxy type strings that InitializeWithDictionary and
		/// ToDictionary exchange.
		/// </summary>
		public static String kMCWirelessProxyTypeKey = "ProxyType";
		public static String kMCWirelessProxyTypeNone = "None";
		public static String kMCWirelessProxyTypeManual = "Manual";
		public static String kMCWirelessProxyTypeAutomatic = "Auto";
		
		public static String kMCWirelessProxyServerKey = "ProxyServer";
		public static String kMCWirelessProxyServerPortKey = "ProxyServerPort";
		public static String kMCWirelessProxyUsernameKey = "ProxyUsername";
		public static String kMCWirelessProxyPasswordKey = "ProxyPassword";
		
		public static String kMCWirelessProxyPACURLKey = "ProxyPACURL";

		/// <summary>
		/// The proxy fields are filled from the dictionary according to the proxy type.
		/// ToDictionary writes only the ones that match the current ProxyType.
		/// </summary>
		string proxyUsername;
		string proxyPassword;
		string proxyServer;
		int proxyServerPort;
		string proxyPACURL;
		
		/// <summary>
		/// Gets or sets the Proxy username.
		/// </summary>
		/// <value>The Proxy username.</value>
		public String ProxyUsername
		{
			get
			{
				return this.proxyUsername;
			}
			set
			{
				CheckPropertyChanged<String>("ProxyUsername", ref this.proxyUsername, ref value);
			}
		}
		
		/// <summary>
		/// Gets or sets the Proxy password.
		/// </summary>
		/// <value>The Proxy password.</value>
		public String ProxyPassword
		{
			get
			{
				return this.proxyPassword;
			}
			set
			{
				CheckPropertyChanged<String>("ProxyPassword", ref this.proxyPassword, ref value);
			}
		}
		
		/// <summary>
		/// Gets or sets the Proxy server.
		/// </summary>
		/// <value>The Proxy server.</value>
		public String ProxyServer
		{
			get
			{
				return this.proxyServer;
			}
			set
			{
				// The server validator runs on every assignment and does not look at ProxyType. An
				// empty server is therefore listed as invalid even under the None proxy type.
				this.validateProxyServer(ref value);
				CheckPropertyChanged<String>("ProxyServer", ref this.proxyServer, ref value);
			}
		}
		
		/// <summary>
		/// Gets or sets the Proxy server port.
		/// </summary>
		/// <value>The Proxy server port.</value>
		public int ProxyServerPort
		{
			get
			{
				return this.proxyServerPort;
			}
			set
			{
				CheckPropertyChanged<int>("ProxyServerPort", ref this.proxyServerPort, ref value);
			}
		}
		
		/// <summary>
		/// Gets or sets the Proxy PAC URL.
		/// </summary>
		/// <value>The Proxy PAC URL.</value>
		public String ProxyPACURL
		{
			get
			{
				return this.proxyPACURL;
			}
			set
			{
				CheckPropertyChanged<String>("ProxyPACURL", ref this.proxyPACURL, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the type of the Proxy.
		/// </summary>
		/// <value>The type of the Proxy.</value>
		WirelessProxyType proxyType;
		public WirelessProxyType ProxyType
		{
			get
			{
				return this.proxyType;
			}
			set
			{
				CheckPropertyChanged<WirelessProxyType>("ProxyType", ref this.proxyType, ref value);
			}
		}
		#endregion
		
		#region Connectivity
		bool autoJoin;

		WirelessEncryptionType encryptionType;
		String serviceSetIdentifier;
		String mPassword;
		
		bool hiddenNetwork;
		
		Guid identityCertificateUUID;
		WirelessEAPContent eapContent;
		
		/// <summary>
		/// This handler is created in InitializeWithDictionary and attached to PropertyChanged only
		/// after the main settings have been assigned.
		/// </summary>
		PropertyChangedEventHandler payloadChangedEventHandler;
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="WirelessPayload"/> auto join.
		/// </summary>
		/// <value><c>true</c> if auto join; otherwise, <c>false</c>.</value>
		public bool AutoJoin
		{
			get
			{
				return this.autoJoin;
			}
			set
			{
				CheckPropertyChanged<bool>("AutoJoin", ref this.autoJoin, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the type of the encryption.
		/// </summary>
		/// <value>The type of the encryption.</value>
		public WirelessEncryptionType EncryptionType
		{
			get
			{
				return this.encryptionType;
			}
			set
			{
				CheckPropertyChanged<WirelessEncryptionType>("EncryptionType", ref this.encryptionType, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the service set identifier for the wireless network.
		/// </summary>
		/// <value>The service set identifier.</value>
		public String ServiceSetIdentifier
		{
			get
			{
				return this.serviceSetIdentifier;
			}
			set
			{
				this.validateServiceSetIdentifier(ref value);
				CheckPropertyChanged<String>("ServiceSetIdentifier", ref this.serviceSetIdentifier, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the password string for the wireless network.
		/// </summary>
		/// <value>The password.</value>
		public String Password
		{
			get
			{
				return this.mPassword;
			}
			set
			{
				CheckPropertyChanged<String>("Password", ref this.mPassword, ref value);
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this instance is an open or a hidden wireless network.
		/// </summary>
		/// <value><c>true</c> if this instance is an open or a hidden wireless network; otherwise, <c>false</c>.</value>
		public bool HiddenNetwork
		{
			get
			{
				return this.hiddenNetwork;
			}
			set
			{
				CheckPropertyChanged<bool>("HiddenNetwork", ref this.hiddenNetwork, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the identity certificate UUID. This specifies the UUID of the wireless identity certificate.
		/// </summary>
		/// <value>The UUID of the identity certificate.</value>
		public Guid IdentityCertificateUUID
		{
			get
			{
				return this.identityCertificateUUID;
			}
			set
			{
				CheckPropertyChanged<Guid>("IdentityCertificateUUID", ref this.identityCertificateUUID, ref value);
			}
		}
		
		public WirelessEAPContent EAPContent
		{
			get
			{
				return this.eapContent;
			}
			set
			{
				// The back-reference to this payload is set only when CheckPropertyChanged reports
				// a change, so reassigning the same content skips it.
				if (CheckPropertyChanged<WirelessEAPContent>("EAPContent", ref this.eapContent, ref value))
				{
					this.eapContent.WirelessPayload = this;
				}
			}
		}
		
		/// <summary>
		/// This is true for the three enterprise members. ToDictionary uses it to decide whether
		/// EAP configuration is written.
		/// </summary>
		public bool IsEnterpiseEncryptionType
		{
			get
			{
				return (this.EncryptionType == WirelessEncryptionType.WirelessEncryptionAnyEnterpriseType
						|| this.EncryptionType == WirelessEncryptionType.WirelessEncryptionWEPEnterpriseType
						|| this.EncryptionType == WirelessEncryptionType.WirelessEncryptionWPAEnterpriseType);
			}
		}
		#endregion Connectivity
		
		#region Init
		public WirelessPayload()
		{
			// The parameterless constructor starts from the embedded template plist rather than an
			// empty dictionary.
			IDictionary<Object, Object> dictionaryFromFile = GetResourcePlistNamed(TemplatePlistName);
			this.InitializeWithDictionary(dictionaryFromFile);
		}
		
		public WirelessPayload(IDictionary<Object, Object> payloadDictionary) : base(payloadDictionary)
		{
			InitializeWithDictionary(payloadDictionary);
		}
		
		/// <summary>
		/// Init with an Xml dictionary
		/// </summary>
		/// <param name="payloadDictionary">Payload dictionary.</param>
		protected void InitializeWithDictionary(IDictionary<Object, Object> payloadDictionary)
		{
			base.InitializeWithDictionary(payloadDictionary);
			// The handler is attached only after the main settings have been assigned, so those
			// initial assignments cannot reach Payload_PropertyChanged. Proxy assignments made
			// after the subscription can reach it whenever they raise PropertyChanged.
			this.payloadChangedEventHandler = new PropertyChangedEventHandler(Payload_PropertyChanged);

			this.ServiceSetIdentifier = this.StringForKey(payloadDictionary, WirelessPayload.kSSIDKey, String.Empty);
			this.Password = this.StringForKey(payloadDictionary, WirelessPayload.kPasswordKey, "");
			this.HiddenNetwork = this.BooleanForKey(payloadDictionary, WirelessPayload.kHiddenNetworkKey, false);
			this.AutoJoin = this.BooleanForKey(payloadDictionary, WirelessPayload.kAutoJoinKey, true);
			// An empty UUID string maps to Guid.Empty. A non-empty string is parsed by the Guid
			// constructor, which throws on a malformed value.
			if (payloadDictionary.ContainsKey(WirelessPayload.kPayloadCertificateUUID))
			{
				String uuidString = payloadDictionary[WirelessPayload.kPayloadCertificateUUID].ToString();
				if (uuidString.Length == 0)
				{
					this.IdentityCertificateUUID = Guid.Empty;
				}
				else
				{
					this.IdentityCertificateUUID = new Guid(uuidString);
				}
			}
			else
			{
				this.IdentityCertificateUUID = Guid.Empty;
			}
			// This must be read before the EAP key is removed below, because it decides between
			// personal and enterprise encryption types.
			bool hasEAPContent = payloadDictionary.ContainsKey(WirelessPayload.kEAPClientConfigurationKey);
			
			if (payloadDictionary.ContainsKey(WirelessPayload.kEncryptionTypeKey))
			{
				this.EncryptionType = WirelessPayload.encryptionTypeForStringAndEAPContent(payloadDictionary[WirelessPayload.kEncryptionTypeKey].ToString(), hasEAPContent);
				// The caller's dictionary is changed here: the encryption key is removed after
				// being read.
				payloadDictionary.Remove(WirelessPayload.kEncryptionTypeKey);
			}
			else
			{
				this.EncryptionType = WirelessEncryptionType.WirelessEncryptionNoneType;
			}
			if (!hasEAPContent)
			{
				// With no EAP sub-dictionary, an empty WirelessEAPContent is created, so
				// EAPContent is non-null after initialization.
				this.EAPContent = new WirelessEAPContent(new Dictionary<Object, Object>());
			}
			else
			{
				this.EAPContent = new WirelessEAPContent((IDictionary<Object, Object>)payloadDictionary[WirelessPayload.kEAPClientConfigurationKey]);
			}
			// The EAP key is removed whether or not it existed. Removing a key that is not there
			// raises no error.
			payloadDictionary.Remove(WirelessPayload.kEAPClientConfigurationKey);
			
			this.PropertyChanged += this.payloadChangedEventHandler;
			
			// Proxies!
			String proxyType = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyTypeKey, "None");

			
			if (proxyType.Equals(WirelessPayload.kMCWirelessProxyTypeManual, StringComparison.InvariantCulture))
			{
				this.ProxyType = WirelessProxyType.WirelessProxyManual;
				this.ProxyServer = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyServerKey, String.Empty);
				this.ProxyServerPort = this.IntForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyServerPortKey, 0);
				this.ProxyUsername = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyUsernameKey, String.Empty);
				this.ProxyPassword = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyPasswordKey, String.Empty);
			}
			else if (proxyType.Equals(WirelessPayload.kMCWirelessProxyTypeAutomatic, StringComparison.InvariantCulture))
			{
				this.ProxyType = WirelessProxyType.WirelessProxyAutomatic;
				this.ProxyPACURL = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyPACURLKey, String.Empty);
			}
			else
			{
				// Under the None type, the server and PAC URL are still read into the properties,
				// but ToDictionary writes neither of them for this type.
				this.ProxyType = WirelessProxyType.WirelessProxyNone;
				this.ProxyServer = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyServerKey, String.Empty);
				this.ProxyPACURL = this.StringForKey(payloadDictionary, WirelessPayload.kMCWirelessProxyPACURLKey, String.Empty);
				
			}

		}
		
		// Marks the owning configuration profile as changed.
		void Payload_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// With no owning profile, the change is ignored.
			if (this.ConfigurationProfile != null)
			{
				this.ConfigurationProfile.IsDirty = true;
			}
		}
		/// <summary>
		/// Serializes into a dictionary.
		/// </summary>
		/// <returns>The dictionary.</returns>
		public override IDictionary<Object, Object> ToDictionary()
		{
			// As with other payloads, the added keys must not already be present in the base
			// dictionary, because Add throws on a duplicate.
			IDictionary<Object, Object> serializedDictionary = base.ToDictionary();
			
			// Override these for our purposes
			if (serializedDictionary.ContainsKey(WirelessPayload.kPayloadDisplayName))
			{
				serializedDictionary.Remove(WirelessPayload.kPayloadDisplayName);
			}
			// For example, an SSID of "Home" gives the display name "WiFi (Home)".
			serializedDictionary.Add(WirelessPayload.kPayloadDisplayName, "WiFi (" + this.ServiceSetIdentifier + ")");
			if (serializedDictionary.ContainsKey(WirelessPayload.kPayloadDescription))
			{
				serializedDictionary.Remove(WirelessPayload.kPayloadDescription);
			}
			serializedDictionary.Add(WirelessPayload.kPayloadDescription, "Configures wireless connectivity settings.");
			serializedDictionary.Add(WirelessPayload.kPayloadType, "com.apple.wifi.managed");
			
			serializedDictionary.Add(WirelessPayload.kSSIDKey, this.ServiceSetIdentifier);
			serializedDictionary.Add(WirelessPayload.kHiddenNetworkKey, this.HiddenNetwork);
			serializedDictionary.Add(WirelessPayload.kAutoJoinKey, this.AutoJoin);
			// For example, WPAEnterprise is stored as "WPA". If its EAP dictionary turns out
			// empty, no EAP key is written below, and a reload yields WPAType instead.
			serializedDictionary.Add(WirelessPayload.kEncryptionTypeKey, WirelessPayload.stringForWirelessEncryptionType(this.EncryptionType));
			
			// An empty or null password is left out. On reload a missing password reads back as
			// "".
			if (this.mPassword != null && this.mPassword.Length > 0)
			{
				serializedDictionary.Add(WirelessPayload.kPasswordKey, this.mPassword);
			}
			
			if (this.IsEnterpiseEncryptionType)
			{
				// EAP settings are serialized only for enterprise types, so EAP data held by a
				// personal-mode payload is dropped from the output.
				IDictionary<Object,Object> eapDictionary = this.EAPContent.ToDictionary();
				if (eapDictionary.Keys.Count > 0)
				{
					serializedDictionary.Add(WirelessPayload.kEAPClientConfigurationKey, eapDictionary);
				}
			}
			if (this.IdentityCertificateUUID != Guid.Empty)
			{
				// Guid.Empty means no identity certificate, so no key is written for it. Otherwise
				// the UUID is written as an upper-case string.
				serializedDictionary.Add(WirelessPayload.kPayloadCertificateUUID, this.IdentityCertificateUUID.ToString().ToUpper());
			}
			if (this.ProxyType == WirelessProxyType.WirelessProxyManual)
			{
				serializedDictionary.Add(WirelessPayload.kMCWirelessProxyTypeKey, WirelessPayload.kMCWirelessProxyTypeManual);
				// The manual server and port are always written, with a port of 0 when it was
				// never set. Username and password are added only when non-empty.
				serializedDictionary.Add(WirelessPayload.kMCWirelessProxyServerKey, this.ProxyServer);
				serializedDictionary.Add(WirelessPayload.kMCWirelessProxyServerPortKey, this.ProxyServerPort);
				if (this.ProxyUsername != null && this.ProxyUsername.Length > 0)
				{
					serializedDictionary.Add(WirelessPayload.kMCWirelessProxyUsernameKey, this.ProxyUsername);
				}
				if (this.proxyPassword != null && this.ProxyPassword.Length > 0)
				{
					serializedDictionary.Add(WirelessPayload.kMCWirelessProxyPasswordKey, this.ProxyPassword);
				}
			}
			else if (this.ProxyType == WirelessProxyType.WirelessProxyAutomatic)
			{
				serializedDictionary.Add(WirelessPayload.kMCWirelessProxyTypeKey, WirelessPayload.kMCWirelessProxyTypeAutomatic);
				// In automatic mode only the PAC URL is written, and only when it is non-empty.
				if (this.ProxyPACURL != null && this.ProxyPACURL.Length > 0)
				{
					serializedDictionary.Add(WirelessPayload.kMCWirelessProxyPACURLKey, this.ProxyPACURL);
				}
			}
			else
			{
				// With no proxy, only the type string is written. Any stored server or PAC URL is
				// omitted.
				serializedDictionary.Add(WirelessPayload.kMCWirelessProxyTypeKey, WirelessPayload.kMCWirelessProxyTypeNone);
			}
			return serializedDictionary;
		}
		#endregion
		
		#region Validation
		/// <summary>
		/// Validates the service set identifier.
		/// </summary>
		/// <returns><c>true</c>, if service set identifier was validated, <c>false</c> otherwise.</returns>
		/// <param name="value">Value.</param>
		bool validateServiceSetIdentifier(ref String value)
		{
			bool isValid = false;
			bool hasTrailingWhiteSpace = false;
			bool hasContent = value != null && value.Length > 0;
			if (hasContent)
			{
				String trimmedString = value.TrimEnd(null);
				hasTrailingWhiteSpace = !trimmedString.Equals(value);
			}
			this.InvalidPropertyNames.Remove("ServiceSetIdentifier");
			this.InvalidPropertyNames.Remove("ServiceSetIdentifier_TrailingWhitespace");
			
			isValid = hasContent && !hasTrailingWhiteSpace;
			if (!isValid)
			{
				this.InvalidPropertyNames.Add("ServiceSetIdentifier");
				if (hasTrailingWhiteSpace)
				{
					this.InvalidPropertyNames.Add("ServiceSetIdentifier_TrailingWhitespace");
				}

			}
			return isValid;	
		}
		
		/// <summary>
		/// The server is valid when it is non-null and non-empty. "ProxyServer" is removed first
		/// and re-added on failure, so it appears at most once.
		/// </summary>
		bool validateProxyServer(ref String value)
		{
			bool isOk = false;
			this.InvalidPropertyNames.Remove("ProxyServer");
			
			isOk = value != null && value.Length > 0;
			
			if (!isOk)
			{
				this.InvalidPropertyNames.Add("ProxyServer");
			}
			return isOk;
		}
		
		/// <summary>
		/// Under a manual proxy the username must be non-empty. Every other proxy type passes.
		/// </summary>
		bool validateProxyUserName()
		{
			bool isOk = false;
			if (this.ProxyType == WirelessProxyType.WirelessProxyManual)
			{
				if (this.ProxyUsername.Length > 0)
				{
					isOk = true;
				}
			}
			else
			{
				isOk = true;
			}
			return isOk;
		}
		#endregion

		/// <summary>
		/// Extension for removal handler.
		/// </summary>
		/// <param name="removedPayload">Removed payload.</param>
		public override void willRemovePayload(Payload removedPayload)
		{
			if (removedPayload != null)
			{
				if (removedPayload.UUID.Equals(this.IdentityCertificateUUID))
				{
					this.IdentityCertificateUUID = Guid.Empty;
				}
				if (this.EAPContent != null)
				{
					this.EAPContent.willRemovePayload(removedPayload);
				}
			}
		}


		#region ToString()
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="WirelessPayload"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="WirelessPayload"/>.</returns>
		public override string ToString()
		{
			// One tab-indented line is appended per field after the base text. Proxy details are
			// listed beneath the proxy type line whatever the type, and the network password is
			// not included.
			String retString = base.ToString();
			retString += "\n\tService Set Identifier: " + this.serviceSetIdentifier;
			retString += "\n\tHidden Network: " + this.hiddenNetwork;
			retString += "\n\tAuto Join: " + this.autoJoin;
			retString += "\n\tIdentity Certificate UUID: " + this.identityCertificateUUID;
			retString += "\n\tProxy Type: " + this.proxyType;
			retString += "\n\t\tServer: " + this.proxyServer;
			retString += "\n\t\tServer Port: " + this.proxyServerPort.ToString();
			retString += "\n\t\tUsername: " + this.proxyUsername;
			// The proxy password is masked in this string.
			retString += "\n\t\tPassword: " + (String.IsNullOrEmpty(this.proxyPassword) ? "" : "********");
			retString += "\n\t\tPAC URL: " + this.proxyPACURL;
			return retString;
		}
		#endregion
	}
}
