/*
 * A single on-demand match domain that pairs a domain name with a condition. Each assignment to
 * either property raises PropertyChanged, even when the value does not change.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Com.Apple.DTConfigKit
{
	
	public class PHBVPNOnDemandDomain : INotifyPropertyChanged
	{
		public PHBVPNOnDemandDomain ()
		{
			// The default text is looked up as a WPF application resource. It is null when the
			// resource is missing, and there must be a current Application or this line throws.
			Domain = (string)Application.Current.TryFindResource ("UntitledDomain");
			Condition = VPNOnDemandConditionType.VPNOnDemandConditionAlways;
		}
		
		#region INotifyPropertyChanged
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged (String info)
		{
			if (PropertyChanged != null) {
				PropertyChanged (this, new PropertyChangedEventArgs (info));
			}
		}
		
		#endregion
		
		private string mDomain;
		public string Domain {
			get { return mDomain; }
			
			set {
				mDomain = value;
				NotifyPropertyChanged ("Domain");
			}
		}
		
		private VPNOnDemandConditionType mCondition;
		public VPNOnDemandConditionType Condition {
			get { return mCondition; }
			
			set {
				mCondition = value;
				NotifyPropertyChanged ("Condition");
			}
		}
	}
}
