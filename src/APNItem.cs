/*
 * Holds one access point entry (name, username, password, proxy host and port) and converts it to
 * and from a dictionary keyed by short string constants. The name, username and password setters
 * each run a validator before CheckPropertyChanged, and the validator keeps InvalidPropertyNames
 * in step: a null or empty value adds that property's name, and a non-empty value removes it. The
 * proxy values skip validation. ToDictionary always writes the name but writes the other fields
 * only when set, so keys left out on writing come back as empty strings or zero on reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Com.Apple.DTConfigKit
{
	public class APNItem : PropertyNotificationBase, ICloneable
	{
		/// <summary>
		/// The dictionary constructor and ToDictionary share these keys, so changing one changes
		/// both reading and writing.
		/// </summary>
		private const string kMCManagedAPNName = "apn";
		private const string kMCManagedAPNUserName = "username";
		private const string kMCManagedAPNPassword = "password";
		private const string kMCManagedAPNProxy = "proxy";
		private const string kMCManagedAPNProxyPort = "proxyPort";
		
		private string apnName;
		private string apnUsername;
		private string apnPassword;
		private string mProxyServer;
		private int mProxyPort;
		
		/// <summary>
		/// Lists the names of properties whose value is currently null or empty. The getter creates
		/// the list on first use, so the validators can run from the first setter call in a
		/// constructor.
		/// </summary>
		private ObservableCollection<string> invalidPropertyNames;
		
		public APNItem() : base()
		{
			// Assigning empty strings through the setters runs the validators, so a new item
			// starts with APNName, APNUsername and APNPassword all listed as invalid.
			APNName = String.Empty;
			APNUsername = String.Empty;
			APNPassword = String.Empty;
			ProxyServer = String.Empty;
			ProxyPort = 0;
		}
		
		public APNItem(IDictionary<object,object> d) : base()
		{
			// The "" and 0 fallbacks passed here are the same values that ToDictionary treats as
			// unset.
			APNName = StringForKey(d, kMCManagedAPNName, "");
			APNUsername = StringForKey(d, kMCManagedAPNUserName, "");
			// Setting the password empty first lists it as invalid. The later assignment from the
			// dictionary removes that entry again if the stored password is non-empty.
			APNPassword = String.Empty;
			ProxyServer = StringForKey(d, kMCManagedAPNProxy, "");
			ProxyPort = IntForKey(d, kMCManagedAPNProxyPort, 0);
			APNPassword = StringForKey(d, kMCManagedAPNPassword, "");
		}
		
		public IDictionary<object,object> ToDictionary()
		{
			IDictionary<object,object> d = new Dictionary<object,object>();
			
			// required values
			d.Add(kMCManagedAPNName, APNName);
			
			// For example, an item with username "u", no proxy and port 0 yields only the apn and
			// username keys.
			if (APNUsername != String.Empty)
				d.Add(kMCManagedAPNUserName, APNUsername);
			if (ProxyServer != String.Empty)
				d.Add(kMCManagedAPNProxy, ProxyServer);
			if (ProxyPort != 0)
				d.Add(kMCManagedAPNProxyPort, ProxyPort);
			if (APNPassword != String.Empty)
				d.Add(kMCManagedAPNPassword, APNPassword);

			return d;
		}
		
		public ObservableCollection<string> InvalidPropertyNames
		{
			get 
			{ 
				if (invalidPropertyNames == null)
				{
					invalidPropertyNames = new ObservableCollection<string>();
				}
				return invalidPropertyNames; 
			}
		}
		
		public string APNName 
		{ 
			get { return apnName; } 
			set 
			{
				validateAPNName(ref value);
				CheckPropertyChanged("APNName", ref apnName, ref value); 
			}
		}
		
		public string APNUsername {
			get { return apnUsername; }
			set 
			{
				validateAPNUsername(ref value);
				CheckPropertyChanged("APNUsername", ref apnUsername, ref value); 
			}
		}
		
		public string APNPassword {
			get { return apnPassword; }
			set 
			{
				validateAPNPassword(ref value);
				CheckPropertyChanged("APNPassword", ref apnPassword, ref value); 
			}
		}
		
		public string ProxyServer {
			get { return mProxyServer; }
			set 
			{
				CheckPropertyChanged("ProxyServer", ref mProxyServer, ref value); 
			}
		}
		
		public int ProxyPort {
			get { return mProxyPort; }
			set 
			{
				CheckPropertyChanged("ProxyPort", ref mProxyPort, ref value); 
			}
		}
		
		/// <summary>
		/// Returns true and removes the name when the value has at least one character. Otherwise
		/// it adds the name, and the Contains check keeps it from being listed twice. The value is
		/// only read, not changed.
		/// </summary>
		bool validateAPNName(ref string value)
		{
			bool ret = false;
			if (value != null && value.Length > 0)
			{
				// this name is required, and must be a non-null string					
				InvalidPropertyNames.Remove("APNName");
				ret = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains("APNName"))
					InvalidPropertyNames.Add("APNName");
			}
			
			return ret;
		}
		
		bool validateAPNUsername(ref string value)
		{
			bool ret = false;
			if (value != null && value.Length > 0)
			{
				InvalidPropertyNames.Remove("APNUsername");
				ret = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains("APNUsername"))
					InvalidPropertyNames.Add("APNUsername");
			}
			
			return ret;
		}
		
		bool validateAPNPassword(ref string value)
		{
			bool ret = false;
			if (value != null && value.Length > 0)
			{
				InvalidPropertyNames.Remove("APNPassword");
				ret = true;
			}
			else
			{
				if (!InvalidPropertyNames.Contains("APNPassword"))
					InvalidPropertyNames.Add("APNPassword");
			}
			
			return ret;
		}
		
		public override string ToString()
		{
			string str = base.ToString();
			
			str += "\n\tAPN:";
			str += "\n\t\tName: " + APNName;
			str += "\n\t\tUsername: " + APNUsername;
			// A set password appears as a fixed mask, so neither its content nor its length shows
			// in the text.
			str += "\n\t\tPassword: " + (String.IsNullOrEmpty(APNPassword) ? "" : "********");
			
			return str;
		}
		
		/// <summary>
		/// Name, username and password go through their setters, so the copy's InvalidPropertyNames
		/// matches its values; the proxy fields are assigned directly.
		/// </summary>
		public object Clone()
		{
			var apnItem = new APNItem();
			apnItem.APNName = (string)this.apnName.Clone();
			apnItem.APNUsername = (string)this.apnUsername.Clone();
			apnItem.APNPassword = (string)this.apnPassword.Clone();
			apnItem.mProxyServer = this.mProxyServer;
			apnItem.mProxyPort = this.mProxyPort;
			return apnItem;
		}
	}
}
