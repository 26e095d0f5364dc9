/*
 * Holds the HTTP proxy settings attached to a VPN and converts them to and from a key/value
 * dictionary. The constructor works in two passes. First HTTPProxyType picks a mode and fills that
 * mode's fields. Then the enable flags and any credentials can override the mode and refill the
 * fields. ToDictionary writes only the keys for the current ProxyType. validate checks the fields
 * each mode requires, without touching property-change state.
 */
using System;
using System.Collections.Generic;


namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// PHBVPNProxyContent class
	/// This class contains the proxy parameters for any VPN and some helper methods.
	/// </summary>
	public class PHBVPNProxyContent : PropertyNotificationBase
	{
		#region Public

		/// <summary>
		/// Key and value names for the proxy type. The constructor also accepts "1" and "2" as the
		/// numeric forms of Manual and Automatic.
		/// </summary>
		public static string kMCVPNPropNetProxiesHTTPProxyTypeKey = "HTTPProxyType";
		public static string kMCVPNPropNetProxiesHTTPProxyTypeNone = "None";
		public static string kMCVPNPropNetProxiesHTTPProxyTypeManual = "Manual";
		public static string kMCVPNPropNetProxiesHTTPProxyTypeAutomatic = "Automatic";

		public static string kSCPropNetProxiesProxyAutoDiscoveryEnable = "ProxyAutoDiscoveryEnable";

		/// <summary>
		/// Default constructor method for PHBVPNProxyContent
		/// </summary>
		public PHBVPNProxyContent()
		{
			// ProxyPassword is not assigned here and stays null, which the null checks in
			// ToDictionary allow.
			ProxyUsername = string.Empty;
			ProxyServer = string.Empty;
			ProxyPort = 0;
			ProxyURL = string.Empty;
			ProxyType = VPNProxyType.VPNProxyNone;
		}

		/// <summary>
		/// Constructor method for PHBVPNProxyContent
		/// </summary>
		/// <param name="d">A dictionary with the config information</param>
		public PHBVPNProxyContent(IDictionary<object, object> d)
		{
			// A missing key defaults to "None". Matching is case-sensitive, so "manual" falls
			// through to the None branch.
			string httpProxyType = StringForKey(d, kMCVPNPropNetProxiesHTTPProxyTypeKey, kMCVPNPropNetProxiesHTTPProxyTypeNone);
			
			if( httpProxyType.Equals("1", StringComparison.InvariantCulture) ||
			    httpProxyType.Equals(kMCVPNPropNetProxiesHTTPProxyTypeManual, StringComparison.InvariantCulture)) 
			{
				ProxyType = VPNProxyType.VPNProxyManual;
				// The first pass does not read the password. Only the override further down sets
				// ProxyPassword.
				ProxyUsername = (d.ContainsKey(kMCHTTPProxyUsername)) ? d[kMCHTTPProxyUsername].ToString() : String.Empty;
				ProxyServer = (d.ContainsKey(kSCPropNetProxiesHTTPProxy)) ? d[kSCPropNetProxiesHTTPProxy].ToString() : String.Empty;
				ProxyPort = IntForKey(d, kSCPropNetProxiesHTTPPort, 0);
				ProxyURL = String.Empty;
			} 
			else if(httpProxyType.Equals("2", StringComparison.InvariantCulture) || 
			        httpProxyType.Equals(kMCVPNPropNetProxiesHTTPProxyTypeAutomatic, StringComparison.InvariantCulture)) 
			{
				ProxyType = VPNProxyType.VPNProxyAutomatic;
				ProxyURL = (d.ContainsKey(kSCPropNetProxiesProxyAutoConfigURLString)) ? d[kSCPropNetProxiesProxyAutoConfigURLString].ToString() : String.Empty;
				ProxyUsername = String.Empty;
				ProxyPort = 0;
				ProxyServer = String.Empty;
			} 
			else 
			{
				ProxyType = VPNProxyType.VPNProxyNone;
				ProxyUsername = String.Empty;
				ProxyServer = String.Empty;
				ProxyPort = 0;
				ProxyURL = String.Empty;
			}
			
			// Either auto flag set to exactly 1 counts as auto-config.
			bool isProxyAutoConfigEnabled = ((IntForKey(d, kSCPropNetProxiesProxyAutoDiscoveryEnable, 0) == 1) || (IntForKey(d, kSCPropNetProxiesProxyAutoConfigEnable, 0) == 1));
			bool isHTTPProxyEnabled = (IntForKey(d, kSCPropNetProxiesHTTPEnable, 0) == 1);
			bool isHTTPSProxyEnabled = (IntForKey(d, kSCPropNetProxiesHTTPSEnable, 0) == 1);
			
			string httpProxyPassword = StringForKey(d, kMCHTTPProxyPassword, "");
			string httpProxyUsername = StringForKey(d, kMCHTTPProxyUsername, "");
			
			// Example: with HTTPEnable 0, HTTPSEnable 0 and ProxyAutoDiscoveryEnable 1, the mode
			// becomes Automatic whatever HTTPProxyType said, and the URL is read again, defaulting
			// to empty.
			if(!isHTTPProxyEnabled && !isHTTPSProxyEnabled && isProxyAutoConfigEnabled)
			{
				ProxyType = VPNProxyType.VPNProxyAutomatic;
				ProxyURL = StringForKey(d,kSCPropNetProxiesProxyAutoConfigURLString,"");
			}
			else if (httpProxyPassword != string.Empty || httpProxyUsername != string.Empty || isHTTPProxyEnabled || isHTTPSProxyEnabled)
			{
				//Force web proxy type to Manual
				if(!isProxyAutoConfigEnabled)
				{
					// Reached when a credential is present or HTTP or HTTPS is enabled, and no
					// auto flag is 1. For example, HTTPProxyType "None" with HTTPEnable 1 becomes
					// Manual. When an auto flag is 1, the first-pass result stands.
					ProxyType = VPNProxyType.VPNProxyManual;
					// Unlike the first pass, "as string" gives null when the stored value is not a
					// string, so these fields can end up null here.
					ProxyServer = (d.ContainsKey(kSCPropNetProxiesHTTPProxy))? d[kSCPropNetProxiesHTTPProxy] as string:string.Empty;
					ProxyPort = IntForKey(d, kSCPropNetProxiesHTTPPort, 0);
					ProxyUsername = (d.ContainsKey(kMCHTTPProxyUsername))? d[kMCHTTPProxyUsername] as string:string.Empty;
					ProxyPassword = (d.ContainsKey(kMCHTTPProxyPassword))? d[kMCHTTPProxyPassword] as string:string.Empty;
				}
			}
		}
		
		/// <summary>
		/// Returns a IDictionary object with the contents of the class.
		/// </summary>
		/// <returns>Returns a IDictionary object with the contents of the class</returns>
		public IDictionary<object, object> ToDictionary()
		{
			IDictionary<object, object> d = new Dictionary<object, object>();
			// HTTPProxyType is never written, so reading the output back depends on the second
			// pass. A Manual entry with a server writes HTTPEnable 1 and reads back as Manual. An
			// Automatic entry writes an auto flag and reads back as Automatic.
			switch (ProxyType)
			{
				case VPNProxyType.VPNProxyAutomatic:
					// With a URL, the auto-config flag and the URL are written. Without one, only
					// the auto-discovery flag is written.
					if (ProxyURL.Length>0) 
					{
						d.Add(kSCPropNetProxiesProxyAutoConfigEnable, 1);
						d.Add(kSCPropNetProxiesProxyAutoConfigURLString, ProxyURL);
					} 
					else
					{
						d.Add(kSCPropNetProxiesProxyAutoDiscoveryEnable, 1);
					}
					break;
					
				case VPNProxyType.VPNProxyManual:
					// The same port is used for both HTTP and HTTPS, and port 0 means no port keys
					// are written.
					if (ProxyPort!=0) 
					{
						d.Add(kSCPropNetProxiesHTTPPort, ProxyPort);
						d.Add(kSCPropNetProxiesHTTPSPort, ProxyPort);
					}
					// A server enables both HTTP and HTTPS. Without a server, no enable flags are
					// written.
					if (ProxyServer.Length>0) 
					{
						d.Add(kSCPropNetProxiesHTTPProxy, ProxyServer);
						d.Add(kSCPropNetProxiesHTTPSProxy, ProxyServer);
						d.Add(kSCPropNetProxiesHTTPEnable, 1);
						d.Add(kSCPropNetProxiesHTTPSEnable, 1);
					}
					if (ProxyUsername != null && ProxyUsername.Length>0) 
					{ 
						d.Add(kMCHTTPProxyUsername, ProxyUsername); 
					}
					
					if (ProxyPassword != null && ProxyPassword.Length > 0)
					{
						d.Add(kMCHTTPProxyPassword, ProxyPassword);
					}
					break;
					
				// None produces an empty dictionary.
				case VPNProxyType.VPNProxyNone:
					break;
			}
			return d;
		}
		#endregion
		#region Private
		string proxyUsername;
		string proxyPassword;
		string proxyServer;
		int proxyPort;
		string proxyURL;
		VPNProxyType proxyType;		
		
		/// <summary>
		/// Key names of the system proxy dictionary, read and written only inside this class.
		/// </summary>
		string kSCPropNetProxiesHTTPEnable = "HTTPEnable";
		string kSCPropNetProxiesHTTPSEnable = "HTTPSEnable";
		string kSCPropNetProxiesHTTPProxy = "HTTPProxy";
		string kSCPropNetProxiesHTTPSProxy = "HTTPSProxy";
		string kSCPropNetProxiesHTTPPort = "HTTPPort";
		string kSCPropNetProxiesHTTPSPort = "HTTPSPort";
		
		string kMCHTTPProxyUsername = "HTTPProxyUsername";
		string kMCHTTPProxyPassword = "HTTPProxyPassword";
		string kSCPropNetProxiesProxyAutoConfigURLString = "ProxyAutoConfigURLString";
		string kSCPropNetProxiesProxyAutoConfigEnable = "ProxyAutoConfigEnable";
		#endregion
		#region Public Attributes

		public string ProxyUsername { get { return proxyUsername; } set { CheckPropertyChanged("ProxyUsername", ref proxyUsername, ref value); } }
		public string ProxyPassword { get { return proxyPassword; } set { CheckPropertyChanged("ProxyPassword", ref proxyPassword, ref value); } }
		public string ProxyServer { get { return proxyServer; } set { CheckPropertyChanged("ProxyServer", ref proxyServer, ref value); } }
		public int ProxyPort { get { return proxyPort; } set { CheckPropertyChanged("ProxyPort", ref proxyPort, ref value); } }
		public string ProxyURL { get { return proxyURL; } set { CheckPropertyChanged("ProxyURL", ref proxyURL, ref value); } }
		public VPNProxyType ProxyType { get { return proxyType; } set { CheckPropertyChanged("ProxyType", ref proxyType, ref value); } }
		
		#endregion
		#region Public Methods

		/// <summary>
		/// &amp;&amp; stops at the first failing check. Manual needs a server and a username,
		/// Automatic needs a URL, and None always passes. For example, Manual with server "proxy"
		/// and an empty username returns false.
		/// </summary>
		public bool validate()
		{
			bool isValid = validateProxyServerAndPort() && validateProxyUserName() && validateProxyURL();
			return isValid;
		}
		
		bool validateProxyServerAndPort()
		{
			bool isValid = false;
			if (ProxyType == VPNProxyType.VPNProxyManual)
			{
				if (ProxyServer != null && ProxyServer.Length > 0)
				{
					isValid = true;
				}
			}
			else
			{
				isValid = true;
			}
			return isValid;
		}
		
		bool validateProxyUserName()
		{
			bool isValid = false;
			if (ProxyType == VPNProxyType.VPNProxyManual)
			{
				if (ProxyUsername.Length > 0)
				{
					isValid = true;
				}
			}
			else
			{
				isValid = true;
			}
			return isValid;
		}
		
		bool validateProxyURL()
		{
			bool isValid = false;
			if (ProxyType == VPNProxyType.VPNProxyAutomatic)
			{
				if (ProxyURL != null && ProxyURL.Length > 0)
				{
					isValid = true;
				}
			}
			else
			{
				isValid = true;
			}
			return isValid;
		}
		#endregion
		#region Overrides
		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns>String representation of this object</returns>
		public override string ToString()
		{
			// The password and proxy type are not included in the text.
			string s = base.ToString();
			s += "\n\tUsername: " + proxyUsername;
			s += "\n\tServer: " + proxyServer;
			s += "\n\tPort: " + proxyPort.ToString();
			s += "\n\tURL: " + proxyURL;
			return s;
		}
		#endregion
	}
}
