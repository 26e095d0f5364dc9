/*
 * Holds the settings of an IPSec VPN payload and converts them to and from a key/value dictionary.
 * The dictionary constructor reads each key with a fallback, splits a trailing hybrid marker off
 * the local identifier, decodes the shared secret from ASCII bytes, and merges three domain lists
 * into one observable collection tagged by condition. ToDictionary reverses this. It writes only
 * non-empty values and picks the certificate key set or the shared-secret key set from
 * MachineAuthenticationType. The RemoteAddress and CertificateUUID setters first run a check that
 * adds or removes the property's name in InvalidPropertyNames, so that list reflects the last
 * value set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// PHBVPNIPSECContent class
	/// This class contains the IPSEC VPN parameters and some helper methods.
	/// </summary>

	public class PHBVPNIPSECContent : PropertyNotificationBase
	{
		#region Public

		// The "hybrid" LocalIdentifier can be used when sharing a common
		// SharedSecret across multiple gateways.
		
		public const string PHBVPNIPSEC_HybridSuffix = "[hybrid]";
		/// <summary>
		/// Dictionary keys used both when reading in the constructor and when writing in
		/// ToDictionary, so changing one string changes both directions.
		/// </summary>
		public const string kAuthNameKey = "XAuthName";
		public const string kAuthEnabledKey = "XAuthEnabled";
		public const string kAuthPasswordKey = "XAuthPassword";
		public const string kRemoteAddressKey = "RemoteAddress";
		public const string kLocalIdentifierKey = "LocalIdentifier";
		public const string kSharedSecretKey = "SharedSecret";
		public const string kPayloadCertificateUUIDKey = "PayloadCertificateUUID";
		public const string kPromptForPINKey = "PromptForVPNPIN";
		public const string kAuthenticationMethodKey = "AuthenticationMethod";
		public const string kVPNOnDemandAlwaysKey = "OnDemandMatchDomainsAlways";
		public const string kVPNOnDemandNeverKey = "OnDemandMatchDomainsNever";
		public const string kVPNOnDemandDNSKey = "OnDemandMatchDomainsOnRetry";
		public const string kVPNOnDemandEnabledKey = "OnDemandEnabled";
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public PHBVPNIPSECContent()
		{
			// Going through the property runs validateRemoteAddress, so a new default object
			// starts with "RemoteAddress" listed in InvalidPropertyNames.
			RemoteAddress = String.Empty;
			AuthName = String.Empty;
			AuthPassword = String.Empty;
			// Guid.Empty fails validateCertificateUUID whatever the authentication type is, so
			// "CertificateUUID" is also listed as invalid from the start.
			CertificateUUID = Guid.Empty;
			LocalIdentifier = String.Empty;
			SharedSecret = String.Empty;
			UseHybridAuthentication = false;
			PromptForPIN = false;
			// These two are assigned through their backing fields, so they skip
			// CheckPropertyChanged.
			mEnableVPNOnDemand = false;
			mAuthPasswordEncryption = false;
			
			mVPNOnDemandDomains = new ObservableCollection<PHBVPNOnDemandDomain>();
			
			MachineAuthenticationType = VPNMachineAuthenticationType.VPNSharedSecretType;
		}

		/// <summary>
		/// Constructor PHBVPNIPSECContent
		/// </summary>
		/// <param name="d">A dictionary with the config information</param>
		public PHBVPNIPSECContent(IDictionary<object, object> d)
		{
			// An absent key falls back to an empty string. A key that is present with a null value
			// throws NullReferenceException on ToString.
			RemoteAddress = (d.ContainsKey(kRemoteAddressKey)) ? d[kRemoteAddressKey].ToString() : String.Empty;
			AuthName = (d.ContainsKey(kAuthNameKey)) ? d[kAuthNameKey].ToString() : String.Empty;
			AuthPassword = (d.ContainsKey(kAuthPasswordKey)) ? d[kAuthPasswordKey].ToString() : String.Empty;
			string localIdentifier = (d.ContainsKey(kLocalIdentifierKey)) ? d[kLocalIdentifierKey].ToString() : String.Empty;
			// Example: "vpn.example[hybrid]" gives LocalIdentifier "vpn.example" and
			// UseHybridAuthentication true. IndexOf finds the first marker, so
			// "a[hybrid]b[hybrid]" becomes "a". Without the marker, the hybrid flag is not
			// assigned here and keeps its field default of false.
			if (localIdentifier.EndsWith(PHBVPNIPSEC_HybridSuffix))
			{
				LocalIdentifier = localIdentifier.Substring(0, localIdentifier.IndexOf(PHBVPNIPSEC_HybridSuffix));
				UseHybridAuthentication = true;
			}
			else
			{
				LocalIdentifier = localIdentifier;
			}
			// The value must be a byte array or the cast throws InvalidCastException. When the key
			// is absent or the array is empty, SharedSecret is never assigned and stays null,
			// because this constructor does not run the default one. ASCII decoding turns bytes
			// above 127 into '?'.
			byte[] secret = (d.ContainsKey(kSharedSecretKey)) ? (byte[])d[kSharedSecretKey] : null;
			if (secret != null && secret.Length > 0)
			{
				System.Text.Encoding encoding = System.Text.Encoding.ASCII;
				SharedSecret = encoding.GetString(secret);
			}
			// Only the exact, case-sensitive text "Prompt" turns this on. Any other value, or no
			// key, leaves it false.
			AuthPasswordEncryption = StringForKey(d, "XAuthPasswordEncryption", "") == "Prompt";
			if (d.ContainsKey(kPayloadCertificateUUIDKey))
			{
				// A malformed value makes the Guid constructor throw FormatException. The setter's
				// check runs before the authentication method is read further down, so it sees the
				// type field as it is at this point, not the type from the dictionary.
				CertificateUUID = new Guid(d[kPayloadCertificateUUIDKey].ToString());
			}
			else
			{
				CertificateUUID = Guid.Empty;
			}
			PromptForPIN = BooleanForKey(d, kPromptForPINKey, false);
			mVPNOnDemandDomains = new ObservableCollection<PHBVPNOnDemandDomain>();
			// Any nonzero integer enables on-demand, for example 2 gives true.
			EnableVPNOnDemand = (IntForKey(d, kVPNOnDemandEnabledKey, 0) == 0) ? false : true;
			
			// The three lists are appended in the order Always, Never, OnRetry, so the collection
			// groups domains by condition. A value that is not an IList<object> is skipped. A
			// non-string element makes the foreach cast throw InvalidCastException. Each new
			// PHBVPNOnDemandDomain looks up its resource default before Domain is overwritten.
			if (d.ContainsKey(kVPNOnDemandAlwaysKey))
			{
				IList<object> vpnOnDemandAlways = d[kVPNOnDemandAlwaysKey] as IList<object>;
				if (vpnOnDemandAlways != null)
				{
					foreach (string domain in vpnOnDemandAlways)
					{
						PHBVPNOnDemandDomain newDomain = new PHBVPNOnDemandDomain();
						newDomain.Domain = domain;
						newDomain.Condition = VPNOnDemandConditionType.VPNOnDemandConditionAlways;
						mVPNOnDemandDomains.Add(newDomain);
					}
				}
			}
			
			if (d.ContainsKey(kVPNOnDemandNeverKey))
			{
				IList<object> vpnOnDemandNever = d[kVPNOnDemandNeverKey] as IList<object>;
				if (vpnOnDemandNever != null)
				{
					foreach (string domain in vpnOnDemandNever)
					{
						PHBVPNOnDemandDomain newDomain = new PHBVPNOnDemandDomain();
						newDomain.Domain = domain;
						newDomain.Condition = VPNOnDemandConditionType.VPNOnDemandConditionNever;
						mVPNOnDemandDomains.Add(newDomain);
					}
				}
			}
			
			if (d.ContainsKey(kVPNOnDemandDNSKey))
			{
				IList<object> vpnOnDemandDNS = d[kVPNOnDemandDNSKey] as IList<object>;
				if (vpnOnDemandDNS != null)
				{
					foreach (string domain in vpnOnDemandDNS)
					{
						PHBVPNOnDemandDomain newDomain = new PHBVPNOnDemandDomain();
						newDomain.Domain = domain;
						newDomain.Condition = VPNOnDemandConditionType.VPNMatchDomainOnRetry;
						mVPNOnDemandDomains.Add(newDomain);
					}
				}
			}
			
			string authMethod = StringForKey(d, kAuthenticationMethodKey, "");
			// The stored method value is the same text as the key name "SharedSecret". Any value
			// other than these two, or none, leaves the type unchanged.
			if (authMethod == kSharedSecretKey) {
				MachineAuthenticationType = VPNMachineAuthenticationType.VPNSharedSecretType;
			} else if (authMethod == "Certificate") {
				MachineAuthenticationType = VPNMachineAuthenticationType.VPNCertificateType;
			}
		}

		/// <summary>
		/// Gets a dictionary to be streamed
		/// </summary>
		/// <returns></returns>
		public IDictionary<object, object> ToDictionary()
		{
			// Builds a new dictionary on each call. Empty values are left out rather than written
			// as empty strings.
			IDictionary<object, object> d = new Dictionary<object, object>();
			if(RemoteAddress.Length > 0) d.Add(kRemoteAddressKey, RemoteAddress);
			// A non-empty AuthName also writes XAuthEnabled = 1. Without a name, neither key
			// appears.
			if(AuthName != null && AuthName.Length > 0)
			{
				d.Add(kAuthNameKey, AuthName);
				d.Add(kAuthEnabledKey, 1);
			}
			if(AuthPassword != null && AuthPassword.Length > 0) d.Add(kAuthPasswordKey, AuthPassword);
			// Any type other than these two writes no AuthenticationMethod key and none of the
			// branch-specific keys below.
			if(MachineAuthenticationType == VPNMachineAuthenticationType.VPNCertificateType)
			{
				d.Add(kAuthenticationMethodKey, "Certificate");
			}
			else if(MachineAuthenticationType == VPNMachineAuthenticationType.VPNSharedSecretType)
			{
				d.Add(kAuthenticationMethodKey, kSharedSecretKey);
			}
			// The on-demand flag and domain lists are written only in the certificate branch.
			// Under shared-secret authentication they are not written, even if domains exist.
			// PromptForPIN is written only together with a non-empty UUID. The UUID is
			// upper-cased, so "1b4e28ba-…" is written as "1B4E28BA-…".
			if (MachineAuthenticationType == VPNMachineAuthenticationType.VPNCertificateType)
			{
				if( !CertificateUUID.Equals(Guid.Empty))
				{
					d.Add(kPayloadCertificateUUIDKey, CertificateUUID.ToString().ToUpper());
					d.Add(kPromptForPINKey, PromptForPIN);
				}
				
				// Written as 0 or 1 whenever the certificate type is used, even when no domains
				// are set.
				d.Add(kVPNOnDemandEnabledKey, EnableVPNOnDemand ? 1 : 0);
				
				IList<object> vpnOnDemandAlways = new List<object>();
				IList<object> vpnOnDemandNever = new List<object>();
				IList<object> vpnOnDemandDNS = new List<object>();
				// Each domain goes into at most one list, chosen by its Condition. Lists that stay
				// empty are left out of the output.
				foreach (PHBVPNOnDemandDomain vpnOnDemandDomain in VPNOnDemandDomains)
				{
					if (vpnOnDemandDomain.Condition == VPNOnDemandConditionType.VPNOnDemandConditionAlways)
					{
						vpnOnDemandAlways.Add(vpnOnDemandDomain.Domain);
					}
					if (vpnOnDemandDomain.Condition == VPNOnDemandConditionType.VPNOnDemandConditionNever)
					{
						vpnOnDemandNever.Add(vpnOnDemandDomain.Domain);
					}
					if (vpnOnDemandDomain.Condition == VPNOnDemandConditionType.VPNMatchDomainOnRetry)
					{
						vpnOnDemandDNS.Add(vpnOnDemandDomain.Domain);
					}
				}
				
				if (vpnOnDemandAlways.Count > 0) d.Add(kVPNOnDemandAlwaysKey, vpnOnDemandAlways);
				if (vpnOnDemandNever.Count > 0) d.Add(kVPNOnDemandNeverKey, vpnOnDemandNever);
				if (vpnOnDemandDNS.Count > 0) d.Add(kVPNOnDemandDNSKey, vpnOnDemandDNS);
			}
			else if (MachineAuthenticationType == VPNMachineAuthenticationType.VPNSharedSecretType)
			{
				// ASCII encoding replaces characters outside ASCII with '?', so such a secret does
				// not read back unchanged through the constructor.
				if (SharedSecret != null && SharedSecret.Length > 0)
				{
					System.Text.Encoding encoding = System.Text.Encoding.ASCII;
					byte[] secret = encoding.GetBytes(SharedSecret);
					d.Add(kSharedSecretKey, secret);
				}
				if (AuthPasswordEncryption)
				{
					d.Add("XAuthPasswordEncryption", "Prompt");
				}
				
				// Mirrors the constructor's split. "vpn.example" with hybrid on is written as
				// "vpn.example[hybrid]". LocalIdentifierType "KeyID" is added whenever an
				// identifier is written.
				if (LocalIdentifier.Length > 0)
				{
					string localIdentifier = LocalIdentifier;
					if (UseHybridAuthentication) localIdentifier += PHBVPNIPSEC_HybridSuffix;
					d.Add(kLocalIdentifierKey, localIdentifier);
					d.Add("LocalIdentifierType", "KeyID");
				}
			}
			return d;
		}
		
		#endregion
		#region Private

		/// <summary>
		/// Created on first use by the InvalidPropertyNames getter. Code that reads this field
		/// directly can find it null.
		/// </summary>
		ObservableCollection<string>					invalidPropertyNames;
		/// <summary>
		/// Assigned directly by both constructors, so the VPNOnDemandDomains setter does not run
		/// during construction.
		/// </summary>
		ObservableCollection<PHBVPNOnDemandDomain>		mVPNOnDemandDomains;
		string											remoteAddress;
		string											authName;
		string											authPassword;
		Guid											certificateUUID;
		string											localIdentifier;
		string											sharedSecret;
		bool											useHybridAuthentication;
		bool											promptForPIN;
		bool											mEnableVPNOnDemand;
		bool											mAuthPasswordEncryption;
		VPNMachineAuthenticationType					machineAuthenticationType;
		#endregion
		#region Public Attributes

		/// <summary>
		/// Gets the list of invalid property names.
		/// </summary>
		/// <remarks>Properties with invalid parameters add themselves to the list
		/// when its set.</remarks>
		public ObservableCollection<string> InvalidPropertyNames
		{
			get
			{
				// Created on demand because the validators run from property setters while a
				// constructor is still executing, before anything else has created the list.
				if (invalidPropertyNames == null) invalidPropertyNames = new ObservableCollection<string>();
				return invalidPropertyNames;
			}
		}
		/// <summary>
		/// The result of the check is not used, so an empty address is still stored and only the
		/// invalid-name list changes. kRemoteAddressKey holds the same text as the property name.
		/// </summary>
		public string RemoteAddress { get { return remoteAddress; } set { validateRemoteAddress(ref value); CheckPropertyChanged(kRemoteAddressKey, ref remoteAddress, ref value); } }
		public string AuthName { get { return authName; } set { CheckPropertyChanged("AuthName", ref authName, ref value); } }
		public string AuthPassword { get { return authPassword; } set { CheckPropertyChanged("AuthPassword", ref authPassword, ref value); } }
		/// <summary>
		/// The check depends on MachineAuthenticationType at the moment of the set. Changing the
		/// type later does not re-run it.
		/// </summary>
		public Guid CertificateUUID { get { return certificateUUID; } set { validateCertificateUUID(ref value); CheckPropertyChanged("CertificateUUID", ref certificateUUID, ref value); } }
		public string LocalIdentifier { get { return localIdentifier; } set { CheckPropertyChanged(kLocalIdentifierKey, ref localIdentifier, ref value); } }
		public string SharedSecret { get { return sharedSecret; } set { CheckPropertyChanged(kSharedSecretKey, ref sharedSecret, ref value); } }
		public bool UseHybridAuthentication { get { return useHybridAuthentication; } set { CheckPropertyChanged("UseHybridAuthentication", ref useHybridAuthentication, ref value); } }
		public bool PromptForPIN { get { return promptForPIN; } set { CheckPropertyChanged("PromptForPIN", ref promptForPIN, ref value); } }
		public bool EnableVPNOnDemand { get { return mEnableVPNOnDemand; } set { CheckPropertyChanged("EnableVPNOnDemand", ref mEnableVPNOnDemand, ref value); } }
		public bool AuthPasswordEncryption { get { return mAuthPasswordEncryption; } set { CheckPropertyChanged("AuthPasswordEncryption", ref mAuthPasswordEncryption, ref value); } }
		public ObservableCollection<PHBVPNOnDemandDomain> VPNOnDemandDomains { get { return mVPNOnDemandDomains; } set { CheckPropertyChanged("VPNOnDemandDomains", ref mVPNOnDemandDomains, ref value); } }
		public VPNMachineAuthenticationType MachineAuthenticationType { get { return machineAuthenticationType; } set { CheckPropertyChanged("MachineAuthenticationType", ref machineAuthenticationType, ref value); } }
		
		#endregion
		#region Private Methods

		/// <summary>
		/// A non-empty value removes the name, and removing a name that is not listed does nothing.
		/// A null or empty value adds the name once, and the Contains guard prevents duplicates.
		/// The ref parameter is never changed.
		/// </summary>
		bool validateRemoteAddress(ref string value)
		{
			bool isValid = false;
			if (value != null && value.Length > 0)
			{
				InvalidPropertyNames.Remove(kRemoteAddressKey);
				isValid = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains(kRemoteAddressKey)) InvalidPropertyNames.Add(kRemoteAddressKey);
			}
			return isValid;
		}
		
		/// <summary>
		/// Valid only when the type is certificate and the value is non-empty. Under shared-secret
		/// authentication, every value, even a real one, is listed as invalid.
		/// </summary>
		bool validateCertificateUUID(ref Guid value)
		{
			bool isValid = false;
			if (MachineAuthenticationType == VPNMachineAuthenticationType.VPNCertificateType && !value.Equals(Guid.Empty))
			{
				InvalidPropertyNames.Remove("CertificateUUID");
				isValid = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains("CertificateUUID")) InvalidPropertyNames.Add("CertificateUUID");
			}
			return isValid;
		}
		
		#endregion
		#region Overrides

		/// <summary>
		/// The password and shared secret appear as eight asterisks when set and as nothing when
		/// empty. The authentication type and on-demand settings are not included.
		/// </summary>
		public override string ToString()
		{
			string s = base.ToString();
			s += "\n\tRemote Address: " + remoteAddress;
			s += "\n\tAuth Name: " + authName;
			s += "\n\tAuth Password: " + (String.IsNullOrEmpty(authPassword) ? "" : "********");
			s += "\n\tCertificateUUID: " + certificateUUID;
			s += "\n\tLocal Identifier: " + localIdentifier;
			s += "\n\tShared Secret: " + (String.IsNullOrEmpty(sharedSecret) ? "" : "********");
			s += "\n\tHybrid Authentication: " + useHybridAuthentication.ToString();
			s += "\n\tPrompt for PIN: " + promptForPIN.ToString();
			return s;
		}
		
		#endregion
	}
}
