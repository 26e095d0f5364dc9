/*
 * Wraps a list of APNItem entries as a payload of type com.apple.apn.managed. Reading runs the
 * base initialization, then unpacks PayloadContent[0].DefaultsData.apns into one APNItem per
 * dictionary. Writing starts from the base dictionary, puts fixed display text in place of the
 * base values and packs the items back along the same path. Two payloads are equal when their
 * written forms give the same XML text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Com.Apple.CoreFoundation;

namespace Com.Apple.DTConfigKit
{
	public class APNPayload : Payload
	{
		public ObservableCollection<APNItem> APNItems
		{
			get { return apnItems; }
			set {
				CheckPropertyChanged("APNItems", ref apnItems, ref value);
			}
		}
		private ObservableCollection<APNItem> apnItems;
		
		/// <summary>
		/// First throws InvalidOperationException when APNItems is empty, for example when the
		/// dictionary has no PayloadContent or an empty PayloadContent array.
		/// </summary>
		public APNItem MainItem { get { return apnItems.First(); } }
		
		public override string IdentifierSuffix { get { return "apn"; } }
		
		static string kMCManagedDefaultsDomainName = "DefaultsDomainName";
		static string kMCManagedAPNDomainName = "com.apple.managedCarrier";
		static string kPayloadContentKey = "PayloadContent";
		static string kMCManagedDefaultsData = "DefaultsData";
		static string kMCManagedAPNList = "apns";
		
		public static string kMCPayloadType = "com.apple.apn.managed";
		
		public APNPayload () : base()
		{
			// This dictionary has no PayloadContent, so InitializeWithDictionary leaves APNItems
			// empty, and the constructor then adds the single blank item itself.
			var payload = new Dictionary<object, object>
			{
				{kPayloadVersion, "1"},
				{kPayloadType, kMCPayloadType}
			};
			InitializeWithDictionary(payload);
			APNItems.Add(new APNItem());
		}
		
		public APNPayload (IDictionary<object, object> d) : base(d)
		{
			InitializeWithDictionary(d);
		}
		
		protected void InitializeWithDictionary(IDictionary<object, object> d)
		{
			base.InitializeWithDictionary(d);
			
			// A new collection replaces the old one, so items from any earlier call are dropped.
			APNItems = new ObservableCollection<APNItem>();
			
			if (d.ContainsKey(kPayloadContentKey))
			{
				var payloadContentArray  = (IList<object>)d[kPayloadContentKey];
				// Only the first entry of the PayloadContent array is read.
				var payloadContentFirstEntry = payloadContentArray.Count() > 0 ? (IDictionary<object, object>)payloadContentArray[0] : null;
				
				if (payloadContentFirstEntry != null)
				{
					IDictionary<object, object> defaultsData = null;
					if (payloadContentFirstEntry.ContainsKey(kMCManagedDefaultsData))
					{
						defaultsData = (IDictionary<object, object>)payloadContentFirstEntry[kMCManagedDefaultsData];
					}
					else
					{
						defaultsData = new Dictionary<object, object>();
					}
					
					IList<object> apnList = null;
					
					if (defaultsData.ContainsKey(kMCManagedAPNList))
					{
						apnList = (IList<object>)defaultsData[kMCManagedAPNList];
						foreach (object item in apnList)
						{
							var apnDictionary = (IDictionary<object, object>)item;

							var apnItem = new APNItem(apnDictionary);
							APNItems.Add(apnItem);
						}
					}
					else
					{
						// A content entry without an apns list still yields one blank item.
						var apnItem = new APNItem();
						APNItems.Add(apnItem);
					}
				}
				
				// The key is removed from the caller's own dictionary, so that dictionary no
				// longer holds PayloadContent after construction.
				d.Remove(kPayloadContentKey);
			}
		}
		
		public override IDictionary<object, object> ToDictionary ()
		{
			IDictionary<object, object> d = base.ToDictionary();
			
			// make sure we have a static display name and description
			if (d.ContainsKey(Payload.kPayloadDisplayName))
				d.Remove(Payload.kPayloadDisplayName);
			d.Add(Payload.kPayloadDisplayName, "Advanced Settings");
			
			if (d.ContainsKey(Payload.kPayloadDescription))
				d.Remove(Payload.kPayloadDescription);
			d.Add(Payload.kPayloadDescription, "Provides customization of carrier Access Point Name.");
			
			var defaultsData = new Dictionary<object, object>();
			
			defaultsData.Add(kMCManagedDefaultsDomainName, kMCManagedAPNDomainName);
			
			// now iterate our APN items and add them
			IList<object> aps = new List<object>();
			
			foreach (APNItem apnItem in APNItems)
			{
				aps.Add(apnItem.ToDictionary());
			}
			
			// With no items, DefaultsData is left out and the content entry carries only the
			// domain name.
			if (aps.Count > 0)
			{
				// add the APN list to defaults data
				var managedAPNs = new Dictionary<object, object>();
				managedAPNs.Add(kMCManagedAPNList, aps);
				
				defaultsData.Add(kMCManagedDefaultsData, managedAPNs);
			}
			
			// add it all to our payload content array
			var payloadContentArray = new List<object>();
			// This is the same nesting that InitializeWithDictionary reads, so a written
			// dictionary reads back into the same items.
			payloadContentArray.Add(defaultsData);
			
			// and add that to our dictionary we got back from the base class
			d.Add(kPayloadContentKey, payloadContentArray);
			
			// make sure we specify our type!
			d.Add(kPayloadType, kMCPayloadType);
			
			return d;
		}
		
		public override string ToString()
		{
			string str = base.ToString();
			
			foreach (APNItem apnItem in APNItems)
			{
				str += "\n";
				str += apnItem.ToString();
			}
			
			return str;
		}
		
		public override bool Equals(object obj)
		{
			IDictionary<object, object> d = ToDictionary();
			// Equality depends on matching XML text, so two payloads whose items differ in order
			// compare unequal.
			string xmlStr = CFConverter.XMLStringFromManagedPropertyList(d);
			
			var apnPayload = obj as APNPayload;
			if (apnPayload != null)
			{
				IDictionary<object, object> otherDict = apnPayload.ToDictionary();
				
				string otherXMLStr = CFConverter.XMLStringFromManagedPropertyList(otherDict);
				
				// compare to the other profile's XML string
				return xmlStr.Equals(otherXMLStr);
			}
			
			return false;
		}
	}
}
