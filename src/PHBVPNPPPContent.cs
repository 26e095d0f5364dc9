/*
 * Holds the settings of a PPP VPN payload and converts them to and from a key/value dictionary.
 * The constructor maps two MPPE flags to an encryption level, and maps the presence of both EAP
 * keys to the authentication type. ToDictionary writes the inverse flags and keys, so the two
 * levels and types survive a round trip. The RemoteAddress setter keeps InvalidPropertyNames up to
 * date as in the other content classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// PHBVPNPPPContent class
	/// This class contains the PPP vpn parameters and some helper methods.
	/// </summary>
	public class PHBVPNPPPContent : PropertyNotificationBase
	{
		#region Public
		/// <summary>
		/// Default constructor for PHBVPNPPPContent.
		/// </summary>
		public PHBVPNPPPContent()
		{
			// AuthenticationType is not assigned here, so it keeps the enum's default value.
			RemoteAddress = String.Empty;
			AuthName = String.Empty;
			AuthPassword = String.Empty;
			EncryptionLevel = VPNEncryptionLevel.VPNAutoEncryption;
		}
		
		/// <summary>
		/// Constructor for PHBVPNPPPContent.
		/// </summary>
		/// <param name="d">A dictionary with the config information.</param>
		public PHBVPNPPPContent(IDictionary<object, object> d)
		{
			AuthName = StringForKey(d, "AuthName", "");
			AuthPassword = StringForKey(d, "AuthPassword", "");
			RemoteAddress = StringForKey(d, "CommRemoteAddress", "");
			
			// Only the integer 1 counts as enabled. Both flags set gives Auto, 128 alone gives
			// Manual, and 40 alone or neither gives None. For example, 40 = 1 with 128 = 0 results
			// in no encryption.
			bool mppe40Enabled = (IntForKey(d, "CCPMPPE40Enabled", 0) == 1) ? true : false;
			bool mppe128Enabled = (IntForKey(d, "CCPMPPE128Enabled", 0) == 1) ? true : false;
			if(mppe128Enabled && mppe40Enabled) EncryptionLevel = VPNEncryptionLevel.VPNAutoEncryption;
			else if(mppe40Enabled == false && mppe128Enabled) EncryptionLevel = VPNEncryptionLevel.VPNManualEncryption;
			else EncryptionLevel = VPNEncryptionLevel.VPNNoEncryption;

			// The casts only require these values to be IList<object>, and any other type throws
			// InvalidCastException. The list contents are not examined. Having both keys selects
			// SecurID, and having only one of them falls back to password.
			bool authEAP = d.ContainsKey("AuthEAPPlugins");
			if (authEAP) {
				IList<object> authEAPPlugins = (IList<object>)d["AuthEAPPlugins"];
			}
			bool authProtocol = d.ContainsKey("AuthProtocol");
			if (authProtocol) {
				IList<object> authProtocols = (IList<object>)d["AuthProtocol"];
			}
			if( authEAP && authProtocol) {
				AuthenticationType = VPNUserAuthenticationType.VPNRSASecurIDType;
			} else {
				AuthenticationType = VPNUserAuthenticationType.VPNPasswordType;
			}
		}
		
		/// <summary>
		/// Returns a IDictionary object with the contents of the class.
		/// </summary>
		/// <returns>Returns a IDictionary object with the contents of the class</returns>
		public IDictionary<object, object> ToDictionary()
		{
			IDictionary<object, object> d = new Dictionary<object, object>();
			// CommRemoteAddress is always written, even when it is empty.
			d.Add("CommRemoteAddress", RemoteAddress);
			if (AuthName != null && AuthName.Length > 0) { d.Add("AuthName", AuthName); }
			// The password is written only for password authentication, so a SecurID configuration
			// leaves it out.
			if (AuthPassword != null && AuthPassword.Length > 0 && AuthenticationType == VPNUserAuthenticationType.VPNPasswordType) { d.Add("AuthPassword", AuthPassword); }
			// The inverse of the constructor's mapping, so each level written here reads back as
			// the same level. An enum value outside these three writes no CCP keys.
			switch (EncryptionLevel)
			{
				case VPNEncryptionLevel.VPNNoEncryption:
					d.Add("CCPEnabled", 0);
					d.Add("CCPMPPE40Enabled", 0);
					d.Add("CCPMPPE128Enabled", 0);
					break;
				case VPNEncryptionLevel.VPNAutoEncryption:
					d.Add("CCPEnabled", 1);
					d.Add("CCPMPPE40Enabled", 1);
					d.Add("CCPMPPE128Enabled", 1);
					break;
				case VPNEncryptionLevel.VPNManualEncryption:
					d.Add("CCPEnabled", 1);
					d.Add("CCPMPPE40Enabled", 0);
					d.Add("CCPMPPE128Enabled", 1);
					break;
			}
			// Writes both AuthEAPPlugins and AuthProtocol, which is exactly what the constructor
			// needs to detect SecurID on read-back.
			if (AuthenticationType == VPNUserAuthenticationType.VPNRSASecurIDType)
			{
				List<object> eapPlugins = new List<object>();
				eapPlugins.Add("EAP-RSA");
				List<object> protocols = new List<object>();
				protocols.Add("EAP");
				d.Add("AuthEAPPlugins", eapPlugins);
				d.Add("AuthProtocol", protocols);
				d.Add("TokenCard", true);
			}
			
			return d;
		}
		
		#endregion
		#region Private

		ObservableCollection<string> invalidPropertyNames;
		string remoteAddress;
		string authName;
		string authPassword;
		VPNUserAuthenticationType authenticationType;
		VPNEncryptionLevel encryptionLevel;
		
		#endregion
		#region Public Attributes

		/// <summary>
		/// An observable collection of invalid property names
		/// </summary>
		public ObservableCollection<string> InvalidPropertyNames
		{
			get
			{
				if (invalidPropertyNames == null) invalidPropertyNames = new ObservableCollection<string>();
				return invalidPropertyNames;
			}
		}
		public string RemoteAddress { get { return remoteAddress; } set { validateRemoteAddress(ref value); CheckPropertyChanged("RemoteAddress", ref remoteAddress, ref value); } }
		public string AuthName { get { return authName; } set { CheckPropertyChanged("AuthName", ref authName, ref value); } }
		public string AuthPassword { get { return authPassword; } set { CheckPropertyChanged("AuthPassword", ref authPassword, ref value); } }
		public VPNUserAuthenticationType AuthenticationType { get { return authenticationType; } set { CheckPropertyChanged("AuthenticationType", ref authenticationType, ref value); } }
		public VPNEncryptionLevel EncryptionLevel { get { return encryptionLevel; } set { CheckPropertyChanged("EncryptionLevel", ref encryptionLevel, ref value); } }
		#endregion
		
		#region Private Methods

		/// <summary>
		/// A non-empty value removes "RemoteAddress" from the list. A null or empty value adds it
		/// once, and the Contains guard prevents duplicates.
		/// </summary>
		bool validateRemoteAddress(ref string value)
		{
			bool isValid = false;
			if (value != null && value.Length > 0)
			{
				InvalidPropertyNames.Remove("RemoteAddress");
				isValid = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains("RemoteAddress")) InvalidPropertyNames.Add("RemoteAddress");
			}
			return isValid;
		}
		
		#endregion
		#region Overrides

		/// <summary>
		/// Description of PHBVPNPPPContent.ToString().
		/// </summary>
		public override string ToString()
		{
			// The password is masked as eight asterisks when set. The encryption level and
			// authentication type are left out.
			string s = base.ToString();
			s += "\n\tRemote Address: " + remoteAddress;
			s += "\n\tAuth Name: " + authName;
			s += "\n\tAuth Password: " + (String.IsNullOrEmpty(authPassword) ? "" : "********");
			return s;
		}
		
		#endregion
	}
}
