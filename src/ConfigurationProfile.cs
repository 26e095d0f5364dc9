/*
 * Models a configuration profile as an editable document. It reads a property-list dictionary into
 * typed sub-payload properties and collections, tracks edits, and writes the same model back out
 * as an XML property list, which can be CMS-signed and have its payload content enveloped.
 * InitializeWithDictionary must run first: it creates every collection, attaches one shared
 * collection-changed handler and one property-changed handler, then dispatches each PayloadContent
 * entry by its PayloadType. Those handlers keep AllCertificates and AllIdentities in step, pass
 * additions and removals to every payload, and raise IsDirty. ToDictionary rebuilds the
 * removal-password payload and renumbers payload identifiers on each call, and Save, SaveTo, Clone
 * and both signing methods go through it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using NLog;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Com.Apple.CoreFoundation;


namespace Com.Apple.DTConfigKit {
	/// <summary>
	/// Acts both as the root payload that contains all the others and as the document the editor
	/// loads and saves; equality and hashing rest on UUID alone.
	/// </summary>
	public class ConfigurationProfile: Payload, IDocument, ICloneable {
        
        /// <summary>
        /// Manifest resource name read by the parameterless constructor, which seeds a new profile
        /// from this template dictionary before applying its own defaults.
        /// </summary>
        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBConfigurationProfileTemplate.plist";
        
        private PasswordPayload passwordPayload;
		/// <summary>
		/// Created in InitializeWithDictionary before any collection is filled, so every payload
		/// added while loading is already hooked. The same instance is attached to the payloads and
		/// to the profile's own PropertyChanged.
		/// </summary>
		private PropertyChangedEventHandler payloadChangedEventHandler;
		/// <summary>
		/// A single shared instance is attached to every payload collection, so all of them route
		/// through Payload_CollectionChanged.
		/// </summary>
		private NotifyCollectionChangedEventHandler payloadCollectionChangedEventHandler;

		private ObservableCollection<ProfilePasswordProtectionPayload> passwordProtectionPayloads;
		private string consentText;
		private string profileRemovalPassword;
		private ProfileRemovableType profileRemovableType;
		private DateTime profileAutoRemovalDate;
		private double profileAutoRemovalInterval;
		private ProfileAutoRemovableType profileAutoRemovableType;
		/// <summary>
		/// Holds only certificate payloads whose IsIdentity is false; Payload_CollectionChanged
		/// maintains it as CertificatePayloads changes, and identity certificates go to
		/// allIdentities instead.
		/// </summary>
		private ObservableCollection<CertificatePayload> allCertificates;
		/// <summary>
		/// Mixes identity certificate payloads and SCEP payloads, which is why its element type is
		/// Payload rather than CertificatePayload.
		/// </summary>
		private ObservableCollection<Payload> allIdentities;

		public ObservableCollection<ProfilePasswordProtectionPayload> PasswordProtectionPayloads {
			get { return passwordProtectionPayloads; }
			set { CheckPropertyChanged("PasswordProtectionPayloads", ref passwordProtectionPayloads, ref value); }
		}

		public string ConsentText {
			get { return consentText;}
			set {CheckPropertyChanged("ConsentText", ref consentText, ref value );}
		}

		public string ProfileRemovalPassword {
			get { return profileRemovalPassword; }
			set {
				// Validation only records the name in InvalidPropertyNames; the value is stored
				// either way, including the empty string that both constructors assign.
				validateRemovalPassword (ref value);
				CheckPropertyChanged ("ProfileRemovalPassword", ref profileRemovalPassword, ref value);
			}
		}

		public ProfileRemovableType ProfileRemovableType {
			get { return profileRemovableType; }
			set {CheckPropertyChanged("ProfileRemovableType", ref profileRemovableType, ref value );}
		}

        /// <summary>
        /// Property-list key for the boolean that ToDictionary derives from ProfileRemovableType
        /// and InitializeWithDictionary reads back to choose that type.
        /// </summary>
        private static string kPayloadRemovalDisallowed = "PayloadRemovalDisallowed";
		/// <summary>
		/// Set to the current time by the parameterless constructor and by Clone; the dictionary
		/// constructor leaves it at its default.
		/// </summary>
		private DateTime mCreationDate;
		public DateTime ProfileAutoRemovalDate {
			get { return profileAutoRemovalDate;}
			set {
				// A past date is still stored; validation only lists the name in
				// InvalidPropertyNames, and ToDictionary later leaves out any date earlier than
				// tomorrow.
				validateAutoRemovalDate (ref value);
				CheckPropertyChanged ("ProfileAutoRemovalDate", ref profileAutoRemovalDate, ref value);
			}
		}

		public double ProfileAutoRemovalInterval {
			get { return profileAutoRemovalInterval; }
			set {
				// The interval is in days. A value below 1 is still stored but marked invalid, and
				// ToDictionary does not write it.
				validateAutoRemovalInterval (ref value);
				CheckPropertyChanged ("ProfileAutoRemovalInterval", ref profileAutoRemovalInterval, ref value);
			}
		}

		public ProfileAutoRemovableType ProfileAutoRemovableType {
			get { return profileAutoRemovableType; }
			set { 
                CheckPropertyChanged("ProfileAutoRemovableType", ref profileAutoRemovableType, ref value );           
			}
		}

		/// <summary>
		/// Returns every certificate payload, identities included, whereas AllCertificates keeps
		/// only the non-identity ones.
		/// </summary>
		public ObservableCollection<CertificatePayload> AllCredentials {
			get { return CertificatePayloads; }
		}

		public ObservableCollection<CertificatePayload> AllCertificates {
			get { return allCertificates; }
			set { CheckPropertyChanged("AllCertificates", ref allCertificates, ref value); }
		}

		public ObservableCollection<Payload> AllIdentities {
			get { return allIdentities; }
			set {
				// AllIdentityAndSCEPPayloads reads the same backing field, so replacing the
				// collection has to announce both names for bound views to refresh.
				if(CheckPropertyChanged("AllIdentities", ref allIdentities, ref value )) {
					FirePropertyChanged("AllIdentityAndSCEPPayloads");
				}
			}
		}

		/// <summary>
		/// An alias of AllIdentities with no backing field of its own.
		/// </summary>
		public ObservableCollection<Payload> AllIdentityAndSCEPPayloads {
			get { return allIdentities;}
		}
		
		/// <summary>
		/// Shared handler for every payload collection. Removed items are announced through
		/// willRemovePayload and taken out of the certificate or identity lists, and added items
		/// are announced, sorted into those lists and hooked for property changes. A Reset, such as
		/// the one Clear raises, carries neither OldItems nor NewItems, so it only sets IsDirty.
		/// </summary>
		private void Payload_CollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null) {
				foreach (Object anOldPayload in e.OldItems)
                {
                    if (anOldPayload is Payload)
                    {
                        // ObservableCollection raises this after the item has left the collection,
                        // so Payloads no longer includes it when the remaining payloads are
                        // notified.
                        willRemovePayload((Payload)anOldPayload);

                        // Certificates are split by IsIdentity so the identity picker and the
                        // plain certificate list each see only their own kind.
                        if (anOldPayload is CertificatePayload)
                        {
                            CertificatePayload oldcert = (CertificatePayload)anOldPayload;
                            if (oldcert.IsIdentity)
                            {
                                AllIdentities.Remove(oldcert);
                            }
                            else
                            {
                                AllCertificates.Remove(oldcert);
                            }
                        }
						// SCEP payloads produce identities, so they are kept alongside identity
						// certificates.
						if(anOldPayload is SCEPPayload)
						{
							SCEPPayload scep = (SCEPPayload)anOldPayload;
							AllIdentities.Remove(scep);
						}
                    }
				}
			}
			if (e.NewItems != null) {
				foreach (Object anNewPayload in e.NewItems) {
                    if (anNewPayload is Payload)
                    {
                        // The item is already in its collection here, so Payloads includes it and
                        // willAddPayload forwards the notice to the new payload itself as well.
                        willAddPayload((Payload)anNewPayload);

                        if (anNewPayload is CertificatePayload)
                        {
                            CertificatePayload newcert = (CertificatePayload)anNewPayload;
                            if(newcert.IsIdentity)
                            {
                                AllIdentities.Add(newcert);
                            }
                            else
                            {
                                AllCertificates.Add(newcert);
                            }
                        }
                        if (anNewPayload is SCEPPayload)
                        {
                            SCEPPayload scep = (SCEPPayload)anNewPayload;
                            AllIdentities.Add(scep);
                        }
                    }

				    // Only incoming items are hooked; their later property changes reach
				    // Payload_PropertyChanged and mark the profile dirty.
				    if (anNewPayload is INotifyPropertyChanged) {
					    ((INotifyPropertyChanged)anNewPayload).PropertyChanged += payloadChangedEventHandler;
				    }
                }
			}
			// Runs for every event, including the adds made while parsing, which is why
			// InitializeWithDictionary clears the flag through its field at the end.
			IsDirty = true;
		}

		/// <summary>
		/// Also attached to the profile's own PropertyChanged. Skipping IsDirty stops setting the
		/// flag from re-entering this handler. Skipping FileUri keeps Load from marking a freshly
		/// opened file as edited. Any other name, IsSigned included, sets IsDirty.
		/// </summary>
		void Payload_PropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			if (!e.PropertyName.Equals ("IsDirty") && !e.PropertyName.Equals ("FileUri")) {
				IsDirty = true;
			}
		}

		
		/// <summary>
		/// Once true, AllowsSaving turns false, and SaveTo copies the signed file on disk instead
		/// of regenerating the plist.
		/// </summary>
		private bool isSigned = false;

		public DateTime CreatedOn {
			get { return mCreationDate; }
			set { CheckPropertyChanged("CreatedOn", ref mCreationDate, ref value); }
		}

		public bool IsSigned {
			get { return isSigned;}
			set {
                CheckPropertyChanged("IsSigned", ref isSigned, ref value );
            }
		}

        private ObservableCollection<KeyValuePair<object, object>> mUnknownKeys;
		/// <summary>
		/// Collects key/value pairs left over after parsing, both from each sub-payload dictionary
		/// and from the top level. It is exposed read-only, and ToDictionary does not write these
		/// pairs back.
		/// </summary>
		public ObservableCollection<KeyValuePair<object, object>> UnknownKeys {
			get { return mUnknownKeys;}
		}

        /// <summary>
        /// Builds a new profile from the embedded template, then overrides display name,
        /// description and creation time. Assigning the empty removal password leaves
        /// "ProfileRemovalPassword" listed in InvalidPropertyNames until a real password is set.
        /// </summary>
        public ConfigurationProfile() {
            mUnknownKeys = new ObservableCollection<KeyValuePair<object, object>>();
            IDictionary<object, object> d = GetResourcePlistNamed(ConfigurationProfile.TemplatePlistName);
            InitializeWithDictionary(d);
            DisplayName = Com.Apple.DTConfigKit.StringResources.ConfigurationProfileDefaultDisplayName;
            DisplayDescription = Com.Apple.DTConfigKit.StringResources.ConfigurationProfileDefaultDescription;
            CreatedOn = DateTime.Now;
            ProfileRemovalPassword = string.Empty;
            ConsentText = string.Empty;
        }

        /// <summary>
        /// Consent text is stored as a dictionary keyed by locale; only the entry under this
        /// "default" key is read or written.
        /// </summary>
        private static string kPayloadConsentText = "ConsentText";
        private static string kPayloadConsentTextDefaultLocale = "default";

		/// <summary>
		/// These two keys are treated as alternatives: a fixed removal date, or a duration in
		/// seconds. InitializeWithDictionary checks the date key first.
		/// </summary>
		private static string kProfileAutoRemovalOnDate = "RemovalDate";
        private static string kProfileAutoRemovalAfterInterval = "DurationUntilRemoval";

		/// <summary>
		/// Hands d to the base and then parses it again here. The unknown-keys list must exist
		/// before InitializeWithDictionary runs, because parsing appends to it. The dictionary is
		/// consumed: parsing removes the keys it understands.
		/// </summary>
		public ConfigurationProfile (IDictionary<object, object> d): base(d)
        {
            mUnknownKeys = new ObservableCollection<KeyValuePair<object, object>>();
            ProfileRemovalPassword = string.Empty;
            ConsentText = string.Empty;
            InitializeWithDictionary(d);
		}

		/// <summary>
		/// Removes every key it handles from d, so a caller should not reuse the dictionary
		/// afterwards. Load calls this again on an existing instance, and every payload collection
		/// is then replaced with a new, empty one before parsing.
		/// </summary>
		protected void InitializeWithDictionary(IDictionary<object, object> d)
        {
			base.InitializeWithDictionary (d);
            ProfileRemovalPassword = string.Empty;
            ConsentText = string.Empty;
			//I need to initialize these to prevent null pointer exceptions when adding payloads.
			payloadChangedEventHandler = new PropertyChangedEventHandler (Payload_PropertyChanged);
			this.payloadCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler (Payload_CollectionChanged);
			// Both must exist before any collection raises an event, because
			// Payload_CollectionChanged adds to and removes from them.
			AllIdentities = new ObservableCollection<Payload> ();
			AllCertificates = new ObservableCollection<CertificatePayload> ();
            // Each collection is assigned before its handler is attached, so the handler sits on
            // the instance that later receives the parsed payloads.
            WirelessPayloads = new ObservableCollection<WirelessPayload>();
			WirelessPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            VPNPayloads = new ObservableCollection<VPNPayload>();
			VPNPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            CalSubPayloads = new ObservableCollection<CalSubPayload>();
			CalSubPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            SCEPPayloads = new ObservableCollection<SCEPPayload>();
			SCEPPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			RawIdentityPayloads = new ObservableCollection<RawIdentityPayload> ();
			RawIdentityPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            CalDAVPayloads = new ObservableCollection<CalDAVPayload>();
			CalDAVPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			CardDAVPayloads = new ObservableCollection<CardDAVPayload> ();
			CardDAVPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			MobileDeviceManagementPayloads = new ObservableCollection<MobileDeviceManagementPayload>();
			MobileDeviceManagementPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            WebClipPayloads = new ObservableCollection<WebClipPayload>();
			WebClipPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			EmailPayloads = new ObservableCollection<EmailPayload> ();
			EmailPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			ExchangePayloads = new ObservableCollection<ExchangePayload> ();
			ExchangePayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			CertificatePayloads = new ObservableCollection<CertificatePayload> ();
			CertificatePayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			PasswordProtectionPayloads = new ObservableCollection<ProfilePasswordProtectionPayload> ();
			PasswordProtectionPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
            LDAPPayloads = new ObservableCollection<LDAPPayload>();
			LDAPPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;
			PasswordProtectionPayloads = new ObservableCollection<ProfilePasswordProtectionPayload> ();
			PasswordProtectionPayloads.CollectionChanged += this.payloadCollectionChangedEventHandler;

            // sub payloads
			if (d.ContainsKey (ConfigurationProfile.kPayloadContent)) {
				IList<object> l;

                // PayloadContent may arrive as an array or a list; any other single value is
                // wrapped in a one-element list so the loop below handles both shapes.
                if (d [ConfigurationProfile.kPayloadContent].GetType () == typeof(Object[]) || d[ConfigurationProfile.kPayloadContent].GetType() == typeof(List<object>))
                {
                    l = (IList<object>)d[ConfigurationProfile.kPayloadContent];
                }
                else
                {
                    l = new List<object>();
                    l.Add(d[ConfigurationProfile.kPayloadContent]);
                }
				

				if (l != null) {
					// The foreach casts each entry to a dictionary. A missing PayloadType key
					// leaves payloadType as the empty string, which matches none of the literal
					// types below.
					foreach (IDictionary<object, object> sd in l) {
						String payloadType = "";
						if (sd.ContainsKey (ConfigurationProfile.kPayloadType)) {
							payloadType = sd [ConfigurationProfile.kPayloadType] as string;
						}

						// Single-valued kinds (restriction, password policy, APN) replace their
						// property, so a later entry of the same type overwrites an earlier one.
						// List kinds are appended, which raises Payload_CollectionChanged for
						// each.
						if (payloadType == "com.apple.applicationaccess") {
							RestrictionPayload = new RestrictionPayload (sd);
						} else if (payloadType == "com.apple.mobiledevice.passwordpolicy") {
							PasswordPayload = new PasswordPayload (sd);
						}  else if (payloadType == APNPayload.kMCPayloadType) {
							APNPayload = new APNPayload (sd);
						}  else if (payloadType == "com.apple.eas.account") {
							ExchangePayloads.Add (new ExchangePayload (sd));
						}  else if (payloadType == "com.apple.mail.managed") {
							EmailPayloads.Add (new EmailPayload (sd));
						}  else if (payloadType == "com.apple.vpn.managed") {
							VPNPayloads.Add (new VPNPayload (sd));
						} else if (payloadType == Com.Apple.DTConfigKit.CalSubPayload.kCalSubPayloadType) {
                            CalSubPayloads.Add(new CalSubPayload(sd));
                        } else if (payloadType == CardDAVPayload.kCardDAVPayloadType) {
							CardDAVPayload cd = new CardDAVPayload (sd);
							// These kinds get their back-reference before Add; willAddPayload,
							// reached through the collection event, sets it again to the same
							// profile.
							cd.ConfigurationProfile = this;
							CardDAVPayloads.Add (cd);
						} else if (payloadType == Com.Apple.DTConfigKit.MobileDeviceManagementPayload.kMobileDeviceManagementPayloadType) {
							MobileDeviceManagementPayload m = new MobileDeviceManagementPayload (sd);
							m.ConfigurationProfile = this;
							MobileDeviceManagementPayloads.Add (m);
						} else if (payloadType == SCEPPayload.kSCEPPayloadType) {
							SCEPPayloads.Add (new SCEPPayload (sd));
						} else if (payloadType == RawIdentityPayload.kRawIdentityPayloadType) {
							RawIdentityPayloads.Add(RawIdentityPayload.CreateWithDictionary (sd));
						} else if (payloadType == "com.apple.wifi.managed") {
							WirelessPayload w = new WirelessPayload(sd);
							w.ConfigurationProfile = this;
							WirelessPayloads.Add(w);
						} else if (payloadType == "com.apple.caldav.account") {
							CalDAVPayload c = new CalDAVPayload (sd);
							c.ConfigurationProfile = this;
							CalDAVPayloads.Add(c);
						} else if (payloadType == "com.apple.ldap.account") {
							LDAPPayload ldap = new LDAPPayload (sd);
							ldap.ConfigurationProfile = this;
							LDAPPayloads.Add(ldap);
						} else if (payloadType == "com.apple.webClip.managed") {
							WebClipPayload webClip = new WebClipPayload (sd);
							webClip.ConfigurationProfile = this;
							WebClipPayloads.Add (webClip);
						} else if (CertificatePayload.SupportedPayloadTypes.Contains(payloadType)) {
							CertificatePayloads.Add (CertificatePayload.CreateWithDictionary (sd));
						} else if (payloadType == ProfilePasswordProtectionPayload.kProfileRemovalPasswordType) {
							ProfilePasswordProtectionPayload p = new ProfilePasswordProtectionPayload (sd);
							p.ConfigurationProfile = this;
							PasswordProtectionPayloads.Add (p);
						} else {
							// An unrecognised type creates no payload, but its keys, except
							// PayloadType, still fall into UnknownKeys below.
							ConfigKitSettings.Log.Warn ("Umm... I don't know what kind of Payload to create for " + payloadType);
						}
						// After dispatch, whatever remains in the sub-dictionary apart from
						// PayloadType is recorded as unknown. What lands there depends on which
						// keys each payload constructor removes from sd.
						sd.Remove (Payload.kPayloadType);

						if (sd.Count > 0) {
							foreach (KeyValuePair<object, object> o in sd) {
								UnknownKeys.Add (o);
							}
						}
					}
				}
				// Removed so the top-level unknown-key sweep at the end does not record the whole
				// payload array.
				d.Remove (ConfigurationProfile.kPayloadContent);
			}
            
            // PayloadConsentText pg17
            if (d.ContainsKey(kPayloadConsentText))
            {
                // The consent value is cast to Dictionary<object, object>; any other stored type
                // throws InvalidCastException here.
                IDictionary<object, object> consent = (Dictionary<object, object>)d[kPayloadConsentText];
                this.ConsentText = PropertyNotificationBase.StringForKey(consent, kPayloadConsentTextDefaultLocale, string.Empty);
            }
            else
            {
                this.ConsentText = string.Empty;
            }

			//ProfileAutoRemovableType
			if(d.ContainsKey(kProfileAutoRemovalOnDate)) {
				// A date key selects OnDate, and the date goes through its validating setter, so a
				// date that is already past is kept but flagged invalid.
				this.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_OnDate;
				ProfileAutoRemovalDate = (DateTime)d [kProfileAutoRemovalOnDate];
				d.Remove (kProfileAutoRemovalOnDate);
                // The unused alternative gets a default of 90 days, which passes its validator (at
                // least 1), so switching the removal type in the editor starts from a valid value.
                ProfileAutoRemovalInterval = 90;
			} else if (d.ContainsKey (kProfileAutoRemovalAfterInterval)) {
				this.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_AfterInterval;
				// Unboxing requires the stored value to be a double; an integer-typed value would
				// throw InvalidCastException.
				double i = (double)d [kProfileAutoRemovalAfterInterval];
				d.Remove (kProfileAutoRemovalAfterInterval);
				//Convert seconds to days...
				ProfileAutoRemovalInterval = i/(24 * 60 * 60);
				// Today plus 90 days is on or after tomorrow, so this default passes
				// validateAutoRemovalDate.
				ProfileAutoRemovalDate = System.DateTime.Today.AddDays (90.0);
			} else {
				// Neither key present means the profile never removes itself; both fields still
				// get valid defaults for the editor.
				this.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_Never;
				ProfileAutoRemovalInterval = 90;
				ProfileAutoRemovalDate = System.DateTime.Today.AddDays (90.0);
			}

			//Determine ProfileRemobalPassword and ProfileRemovableType by looking for a password protection payload with a non-empty password
			//and the value of PayloadRemovalDisallowed else...            
            bool payloadRemovalDisallowed = BooleanForKey(d, ConfigurationProfile.kPayloadRemovalDisallowed, false);

            // Each password payload overwrites the previous value, so the last one in the
            // collection decides, even if its password is empty.
            foreach (ProfilePasswordProtectionPayload p in PasswordProtectionPayloads)
            {
                ProfileRemovalPassword = p.ProfilePassword;
            }

            // Decision table: removal disallowed with a non-empty password gives
            // WithAuthentication; disallowed without a password gives Never; allowed, or the key
            // missing, gives Always.
            if (payloadRemovalDisallowed)
            {
                if (ProfileRemovalPassword != string.Empty)
                {
                    ProfileRemovableType = ProfileRemovableType.ProfileRemovable_WithAuthentication;
                }
                else
                {
                    ProfileRemovableType = ProfileRemovableType.ProfileRemovable_Never;
                }
            }
            else {
                ProfileRemovableType = ProfileRemovableType.ProfileRemovable_Always;
            }

			// Assigned through the field so no change notification fires; the collection adds
			// above had set the flag even though nothing was edited.
			isDirty = false;

            // From here on, any change to the profile's own properties other than IsDirty and
            // FileUri marks the document dirty.
            this.PropertyChanged += payloadChangedEventHandler;
		

            // Unknown Keys
            d.Remove(ConfigurationProfile.kPayloadType);

            if (d.Count > 0)
            {
                foreach (KeyValuePair<object, object> o in d)
                {
                    UnknownKeys.Add(o);
                }
            }

		}


        /// <summary>
        /// Besides building the output, this changes the model: it empties
        /// PasswordProtectionPayloads and recreates at most one from ProfileRemovalPassword, can
        /// downgrade ProfileRemovableType, and rewrites every payload's Identifier.
        /// PropertyListRepresentation, Save, SaveTo, Clone and both signing methods all call it.
        /// </summary>
        public override IDictionary<object, object> ToDictionary()
        {
            // Rebuilding the removal password payload and the payload identifiers below fires the
            // change handlers; serializing is no unsaved change, so the flag is put back.
            bool wasDirty = IsDirty;
            // Discards loaded or previously generated password payloads; the removal switch below
            // creates the only one that gets written. Clear raises a Reset, so willRemovePayload
            // is not called for the discarded payloads.
            PasswordProtectionPayloads.Clear();
			IDictionary<object, object> d = base.ToDictionary ();

            //PayloadConsentText pg17
            if (ConsentText != null && ConsentText.Length > 0)
            {
                IDictionary<object, object> s = new Dictionary<object, object>();
                s.Add(kPayloadConsentTextDefaultLocale, ConsentText);
                d.Add(kPayloadConsentText, s);
            }

			//Profile Auto Removable properties
			switch (ProfileAutoRemovableType) {
			case ProfileAutoRemovableType.ProfileAutoRemovable_OnDate:
				// Dates before tomorrow at 00:00 are left out without notice, matching the rule in
				// validateAutoRemovalDate.
				if(ProfileAutoRemovalDate >= System.DateTime.Today.AddDays(1.0))
				{
					d.Add (kProfileAutoRemovalOnDate, ProfileAutoRemovalDate);
				}
				break;
			case ProfileAutoRemovableType.ProfileAutoRemovable_AfterInterval:
				if (ProfileAutoRemovalInterval >=  1.0) {
					// Days back to seconds: 7 days gives 7 * 24 * 60 * 60 = 604800.
					d.Add (kProfileAutoRemovalAfterInterval, ProfileAutoRemovalInterval * 24 * 60 * 60);
				}
				break;
			default:
				break;
			}

            //ProfileRemovableType
            switch(ProfileRemovableType)
            {
                case ProfileRemovableType.ProfileRemovable_Always :
                    // Always writes an explicit false rather than omitting the key.
                    d.Add(kPayloadRemovalDisallowed, false);
                    break;
                case ProfileRemovableType.ProfileRemovable_WithAuthentication :
                    //generate the Profile Removal Password Payload

                    string pw = ProfileRemovalPassword == null ? "" : ProfileRemovalPassword;
                    // WithAuthentication with no password is rewritten to Always on the model
                    // itself, not only in the output. That setter's notification sets IsDirty,
                    // which the final line then restores.
                    if (pw == string.Empty)
                    {
                        ProfileRemovableType = ProfileRemovableType.ProfileRemovable_Always;
                        d.Add(kPayloadRemovalDisallowed, false);
                    }
                    else
                    {
                        d.Add(kPayloadRemovalDisallowed, true);                        

                        // Adding the new payload raises Payload_CollectionChanged, so it is
                        // hooked, announced to the other payloads, and picked up by Payloads in
                        // the loop below.
                        ProfilePasswordProtectionPayload p = new ProfilePasswordProtectionPayload();

                        p.ProfilePassword = pw;

                        PasswordProtectionPayloads.Add(p);
                    }
                    break;
                case ProfileRemovableType.ProfileRemovable_Never:
                    d.Add(kPayloadRemovalDisallowed, true);
                    break;
            }

			//add the sub payloads to this.

			short counter = 1;
			IList<object> addedPayloads = new List<object> ();
			// Identifiers are reassigned on every serialization, following the fixed order of
			// Payloads and numbered from 1. With Identifier "profile.id" and a first payload whose
			// IdentifierSuffix is "wifi", that payload becomes "profile.id.wifi1". Adding or
			// removing a payload renumbers every payload after it.
			foreach (Payload p in Payloads) {
				p.Identifier = Identifier + "." + p.IdentifierSuffix + counter;
				addedPayloads.Add (p.ToDictionary ());
				counter++;
			}

            // Added after base.ToDictionary, so the base dictionary must not already contain these
            // keys or Add throws ArgumentException.
            d.Add(kPayloadType, kPayloadTypeConfiguration);
            d.Add(kPayloadContent, addedPayloads);
            IsDirty = wasDirty;
            return d;
        }


        /// <summary>
        /// Each read serializes anew through ToDictionary, with all of its side effects on
        /// identifiers and the password payload.
        /// </summary>
        public string PropertyListRepresentation
        {
            get
            {
                return CFConverter.XMLStringFromManagedPropertyList(ToDictionary());
            }
        }
        
        public bool HasRestrictionPayload
        {
            get
            {
                // Single-valued payloads report presence by null checks, while the list kinds
                // below check Count.
                return (RestrictionPayload != null); 
            }
        }
        
        public bool HasPasswordPayload
        {
            get
            {
                return (PasswordPayload != null);
            }
        }

        public bool HasWirelessPayload
        {
            get
            {
                return (WirelessPayloads.Count > 0);
            }
        }

        public bool HasVPNPayload
        {
            get
            {
                return (VPNPayloads.Count > 0);
            }
        }

        public bool HasCalSubPayload
        {
            get
            {
                return (CalSubPayloads.Count > 0);
            }
        }

        public bool HasSCPEPayload
        {
            get
            {
                return (SCEPPayloads.Count > 0);
            }
        }

		public bool HasRawIdentityPayload {
			get {
				return(RawIdentityPayloads.Count > 0);
			}
		}

		public bool HasEmailPayload
		{
			get
			{
				return (EmailPayloads.Count > 0);
			}
		}
		
		public bool HasExchangePayload
		{
			get
			{
				return (ExchangePayloads.Count > 0);
			}
		}
		
		public bool HasCertificatePayloads
		{
			get
			{
				// True whenever the collection exists, even when it is empty; Payloads then simply
				// adds nothing from it.
				return (CertificatePayloads != null);
			}
		}

		public bool HasAPNPayload {
			get {
				return (APNPayload != null);
			}
		}

		public bool HasCalDAVPayload {
			get {
				return (CalDAVPayloads.Count > 0);
			}
		}

		public bool HasCardDAVPayload {
			get {
				return (CardDAVPayloads.Count > 0);
			}
		}

        public bool HasLDAPPayload
        {
            get
            {
                return (LDAPPayloads.Count > 0);
            }
        }

		public bool HasWebClipPayload {
			get {
				return (WebClipPayloads.Count > 0);
			}
		}

		public bool HasPasswordProtectionPayload {
			get {
				// Counts the removal-password payloads, which ToDictionary clears and rebuilds on
				// every call.
				return(PasswordProtectionPayloads.Count > 0);
			}
		}
        
        public bool HasMobileDeviceManagementPayload
        {
            get
            {
                return (MobileDeviceManagementPayloads.Count > 0);
            }
        }



        private RestrictionPayload restrictionPayload;
        
        public RestrictionPayload RestrictionPayload
        {
            get
            {
                return restrictionPayload;
            }
            set
            {
                // Shared pattern with PasswordPayload and APNPayload: only on an actual change are
                // the payloads notified, the stored payload hooked for dirty tracking, and the
                // matching Has… property announced so bindings refresh.
                if (CheckPropertyChanged("RestrictionPayload", ref restrictionPayload, ref value))
                {
                    if (value == null)
                    {
                        willRemovePayload(restrictionPayload);
                    }
                    else
                    {
                        willAddPayload(value);
                    }
                    
                    // Checks the field after assignment, so the newly stored payload is the one
                    // hooked.
                    if(restrictionPayload != null) {
						restrictionPayload.PropertyChanged += payloadChangedEventHandler;
					}
                    FirePropertyChanged("HasRestrictionPayload");
                }
            }
        }
        

        public PasswordPayload PasswordPayload
        {
            get
            {
                return passwordPayload;
            }
            set
            {
                if (CheckPropertyChanged("PasswordPayload", ref passwordPayload, ref value))
                {
                    if (value == null)
                    {
                        willRemovePayload(passwordPayload);
                    }
                    else
                    {
                        willAddPayload(value);
                    }
                        
                    if(passwordPayload != null) {
						passwordPayload.PropertyChanged += payloadChangedEventHandler;
					}
                        
                    FirePropertyChanged("HasPasswordPayload");
                }
            }
        }
        

        private ObservableCollection<WirelessPayload> wirelessPayloads;
        
        public ObservableCollection<WirelessPayload> WirelessPayloads
        {
            get
            {
                return wirelessPayloads;
            }
            // Replacing a collection through a setter like this does not attach
            // Payload_CollectionChanged; only InitializeWithDictionary wires handlers to the
            // collections it creates.
            set
            {
                CheckPropertyChanged("WirelessPayloads", ref wirelessPayloads, ref value);
            }
        }

		private ObservableCollection<CardDAVPayload> cardDAVPayloads;
		public ObservableCollection<CardDAVPayload> CardDAVPayloads {
			get { return cardDAVPayloads; }
			set {
				CheckPropertyChanged ("CardDAVPayloads", ref cardDAVPayloads, ref value);
			}
		}

		private ObservableCollection<MobileDeviceManagementPayload> mobileDeviceManagementPayloads;
		public ObservableCollection<MobileDeviceManagementPayload> MobileDeviceManagementPayloads {
			get { return mobileDeviceManagementPayloads; }
			set {
				CheckPropertyChanged ("MobileDeviceManagementPayloads", ref mobileDeviceManagementPayloads, ref value);
			}
		}

		private ObservableCollection<VPNPayload> vpnPayloads;
		public ObservableCollection<VPNPayload> VPNPayloads {
			get { return vpnPayloads; }
			set {
				CheckPropertyChanged ("VPNPayloads", ref vpnPayloads, ref value);
			}
		}

		private ObservableCollection<EmailPayload> emailPayloads;
		public ObservableCollection<EmailPayload> EmailPayloads {
			get { return emailPayloads; }
			set {
				CheckPropertyChanged ("EmailPayloads", ref emailPayloads, ref value);
			}
		}

		private ObservableCollection<WebClipPayload> webclipPayloads;
		public ObservableCollection<WebClipPayload> WebClipPayloads {
			get { return webclipPayloads; }
			set {
				CheckPropertyChanged ("WebClipPayloads", ref webclipPayloads, ref value);
			}
		}

		private ObservableCollection<ExchangePayload> exchangePayloads;
        public ObservableCollection<ExchangePayload> ExchangePayloads
        {
            get
            {
                return exchangePayloads;
            }
            set
            {
                CheckPropertyChanged("ExchangePayloads", ref exchangePayloads, ref value);
            }
        }

        private ObservableCollection<CertificatePayload> certificatePayloads;
		public ObservableCollection<CertificatePayload> CertificatePayloads {
			get { return certificatePayloads; }
			set {
				CheckPropertyChanged ("CertificatePayloads", ref certificatePayloads, ref value);
			}
		}

        private APNPayload apnPayload;

        public APNPayload APNPayload
        {
            get { return apnPayload; }
            set
            {
                if (CheckPropertyChanged("APNPayload", ref apnPayload, ref value))
                {
                    if (value == null)
                    {
                        willRemovePayload(apnPayload);
                    }
                    else
                    {
                        willAddPayload(value);
                    }

                    if (apnPayload != null)
                    {
                        // Hooks the APN payload's MainItem rather than the payload itself, so
                        // edits made inside that item are what mark the profile dirty.
                        apnPayload.MainItem.PropertyChanged += payloadChangedEventHandler;
                    }

                    FirePropertyChanged("HasAPNPayload");
                }
            }
        }

		private ObservableCollection<CalDAVPayload> calDAVPayloads;
		public ObservableCollection<CalDAVPayload> CalDAVPayloads {
			get { return calDAVPayloads; }
			set {
				CheckPropertyChanged ("CalDAVPayloads", ref calDAVPayloads, ref value);
			}
		}

		private ObservableCollection<CalSubPayload> calSubPayloads;
        public ObservableCollection<CalSubPayload> CalSubPayloads
        {
            get
            {
                return calSubPayloads;
            }
            set
            {
                CheckPropertyChanged("CalSubPayloads", ref calSubPayloads, ref value);
            }
        }

		private ObservableCollection<SCEPPayload> scepPayloads;
		public ObservableCollection<SCEPPayload> SCEPPayloads {
			get { return scepPayloads; }
			set {
				CheckPropertyChanged ("SCEPPayloads", ref scepPayloads, ref value);
			}
		}
        
        private ObservableCollection<RawIdentityPayload> rawIdentityPayloads;
        public ObservableCollection<RawIdentityPayload> RawIdentityPayloads
        {
            get
            {
                return rawIdentityPayloads;
            }
            set
            {
                CheckPropertyChanged("RawIdentityPayloads", ref rawIdentityPayloads, ref value);
            }
        }

        private ObservableCollection<LDAPPayload> ldapPayloads;
        public ObservableCollection<LDAPPayload> LDAPPayloads
        {
            get
            {
                return ldapPayloads;
            }
            set
            {
                CheckPropertyChanged("LDAPPayloads", ref ldapPayloads, ref value);
            }
        }
        
        /// <summary>
        /// Builds a new list on each read, in a fixed order: restriction, password policy,
        /// wireless, VPN, email, Exchange, certificates, APN, CalDAV, CardDAV, CalSub, SCEP, raw
        /// identity, LDAP, web clips, removal password, device management. This order fixes the
        /// output order and the numbers ToDictionary appends to identifiers.
        /// </summary>
        public List<Payload> Payloads
        {
            get
            {
                List<Payload> returnedPayloads = new List<Payload>();

                if (HasRestrictionPayload)
                {
                    returnedPayloads.Add(restrictionPayload);
                }

                if (HasPasswordPayload)
                {
                    returnedPayloads.Add(PasswordPayload);
                }

                if (HasWirelessPayload)
                {
                    foreach (WirelessPayload wirelessPayload in WirelessPayloads)
                    {
                        returnedPayloads.Add(wirelessPayload);
                    }
                }

                if (HasVPNPayload)
                {
                    foreach (VPNPayload vpnPayload in VPNPayloads)
                    {
                        returnedPayloads.Add(vpnPayload);
                    }
                }

				if (HasEmailPayload) {
					foreach (EmailPayload emailPayload in EmailPayloads) {
						returnedPayloads.Add (emailPayload);
					}
				}

                if (HasExchangePayload)
                {
                    foreach (ExchangePayload exchangePayload in ExchangePayloads)
                    {
                        returnedPayloads.Add(exchangePayload);
                    }
                }

				if (HasCertificatePayloads) {
					foreach (CertificatePayload certificatePayload in CertificatePayloads) {
						returnedPayloads.Add (certificatePayload);
					}
				}

                if (HasAPNPayload)
                {
                    returnedPayloads.Add(apnPayload);
                }

                if (HasCalDAVPayload)
                {
                    foreach (CalDAVPayload calDavPayload in CalDAVPayloads)
                    {
                        returnedPayloads.Add(calDavPayload);
                    }
                }

                if (HasCardDAVPayload)
                {
                    foreach (CardDAVPayload cardDavPayload in CardDAVPayloads)
                    {
                        returnedPayloads.Add(cardDavPayload);
                    }
                }

                if (HasCalSubPayload)
                {
                    foreach (CalSubPayload calSubPayload in CalSubPayloads)
                    {
                        returnedPayloads.Add(calSubPayload);
                    }
                }

                if (HasSCPEPayload)
                {
                    foreach (SCEPPayload scepPayload in SCEPPayloads)
                    {
                        returnedPayloads.Add(scepPayload);
                    }
                }
                
                if (HasRawIdentityPayload)
                {
                    foreach (RawIdentityPayload rawPayload in RawIdentityPayloads)
                    {
                        returnedPayloads.Add(rawPayload);
                    }
                }

                if (HasLDAPPayload)
                {
                    foreach (LDAPPayload ldapPayload in LDAPPayloads)
                    {
                        returnedPayloads.Add(ldapPayload);
                    }
                }

				if (HasWebClipPayload) {
					foreach (WebClipPayload webclipPayload in WebClipPayloads) {
						returnedPayloads.Add (webclipPayload);
					}
				}
                
                if (HasPasswordProtectionPayload)
                {
                    foreach(ProfilePasswordProtectionPayload passwordProtectionPayload in PasswordProtectionPayloads)
                    {
                        returnedPayloads.Add(passwordProtectionPayload);
                    }
                }

                if (HasMobileDeviceManagementPayload)
                {
                    foreach (MobileDeviceManagementPayload mdmPayload in MobileDeviceManagementPayloads)
                    {
                        returnedPayloads.Add(mdmPayload);
                    }
                }

                return returnedPayloads;
            }
        }
        
        /// <summary>
        /// Gives the payload its back-reference, then forwards the notice to every current payload,
        /// which includes the added one when the call comes from a collection event. IsDirty is set
        /// only inside the loop, so with no payloads at all this method leaves the flag unchanged.
        /// </summary>
        public override void willAddPayload(Payload addedPayload)
        {
            addedPayload.ConfigurationProfile = this;
            
            foreach(Payload p in Payloads)
            {
                IsDirty = true;
                p.willAddPayload(addedPayload);
            }
        }
        
        /// <summary>
        /// Clears the back-reference (a null payload is accepted) and forwards the notice to every
        /// payload still present.
        /// </summary>
        public override void willRemovePayload(Payload removedPayload)
        {
            if (removedPayload != null)
            {
                removedPayload.ConfigurationProfile = null;
            }
            
            foreach(Payload p in Payloads)
            {
                IsDirty = true;
                p.willRemovePayload(removedPayload);
            }
        }
        
        public override string ToString()
        {
            // Appends the signed flag and every payload's own text to the base description, one
            // payload per tab-indented line.
            string toReturn = base.ToString();
            
            toReturn += "\nConfiguration Profile: ";
            toReturn += "\n\tIs Signed: " + IsSigned.ToString();
            toReturn += "\n\tPayloads: \n";
            
            foreach(Payload p in Payloads)
            {
                toReturn += "\n\t" + p.ToString();
            }
            
            return toReturn;
        }
        
        /// <summary>
        /// Returns CMS SignedData whose encapsulated content is the profile plist with
        /// PayloadContent replaced by EncryptedPayloadContent. Returns null after logging when
        /// either collection is null or there is no payload content. Nothing here catches
        /// exceptions, so failures in encryption or signing reach the caller.
        /// </summary>
        public byte[] SignAndEncryptWithCertificateCollection(X509Certificate2Collection signingCertificates, X509Certificate2Collection encryptingCertificates)
        {
            byte[] toReturn = null;

            if (signingCertificates == null)
            {
                Com.Apple.DTConfigKit.ConfigKitSettings.Log.Error("Could not sign configuration profile, there are no certificates to sign with.");
                return toReturn;
            }

            if (encryptingCertificates == null)
            {
                Com.Apple.DTConfigKit.ConfigKitSettings.Log.Error("Could not encrypt configuration profile, there are no certificates to encrypt with.");
                return toReturn;
            }

            // ToDictionary always adds PayloadContent, so the indexer below finds the key.
            IDictionary<object, object> d = ToDictionary();

            IList<object> pc = (IList<object>)d[kPayloadContent];

            if (pc == null || pc.Count <= 0)
            {
                Com.Apple.DTConfigKit.ConfigKitSettings.Log.Error("There is no payload content to encrypt.");
                return toReturn;
            }

            // Only the first certificate is used; any further recipients in the collection are
            // ignored.
            X509Certificate2 encryptingCert = encryptingCertificates[0];

            if (encryptingCert == null)
            {
                Com.Apple.DTConfigKit.ConfigKitSettings.Log.Error("There is no encryption cert.");
                return toReturn;
            }

            // Only the payload array is encrypted; the outer profile keys, such as identifiers and
            // removal settings, stay readable in the signed plist.
            byte[] pcData = CFConverter.XMLDataFromManagedPropertyList(pc);
            CmsRecipient cmsRecipient = new CmsRecipient(encryptingCert);
            ContentInfo contentInfo = new ContentInfo(pcData);
            // Envelopes the serialized payload array for the single recipient, using the
            // content-encryption algorithm named by this OID.
            EnvelopedCms cms = new EnvelopedCms(contentInfo, new AlgorithmIdentifier(new Oid("3DES")));
            cms.Encrypt(cmsRecipient);

            byte[] encryptedPayloadContent = cms.Encode();

            // Swapping the keys keeps the outer dictionary the same shape apart from where the
            // payloads live.
            d.Remove(kPayloadContent);
            d.Add(kEncryptedPayloadContent, encryptedPayloadContent);

            byte[] plistEncryptedPayload = CFConverter.XMLDataFromManagedPropertyList(d);

            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();

            CmsProcessableByteArray data = new CmsProcessableByteArray(plistEncryptedPayload);

            // As with encryption, only the first certificate of the collection is used.
            X509Certificate2 signingCert = signingCertificates[0];

            Org.BouncyCastle.X509.X509Certificate x509Certificate = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(signingCert);

            IList certList = new System.Collections.ArrayList();
            certList.Add(x509Certificate);

            Org.BouncyCastle.X509.Store.IX509Store certs = Org.BouncyCastle.X509.Store.X509StoreFactory.Create(
                                    "Certificate/Collection",
                                    new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(certList));

            generator.AddCertificates(certs);

            // The signing key comes from the application key pair in ConfigKitSettings, not from
            // the certificate collection; signingCertificates[0] only supplies the signer
            // certificate that is embedded in the output.
            AsymmetricCipherKeyPair assymetricKeyPair = Org.BouncyCastle.Security.DotNetUtilities.GetKeyPair(ConfigKitSettings.ApplicationKeyPair);
            generator.AddSigner(assymetricKeyPair.Private, x509Certificate, Org.BouncyCastle.Cms.CmsSignedGenerator.DigestSha1);

            // Passing true encapsulates the data inside the SignedData, so the output carries the
            // plist itself rather than a detached signature.
            CmsSignedData signedData = generator.Generate(data, true);

            toReturn = signedData.GetEncoded();

            return toReturn;
        }

        /// <summary>
        /// Signs the unencrypted XML plist, encoded as UTF-8, with the same key, certificate and
        /// digest setup as above. Any exception is logged and shown in a warning message box, and
        /// null is returned, which SignWithCertificateCollectionAndSave checks for.
        /// </summary>
        public byte[] SignWithCertificateCollection(X509Certificate2Collection certificateCollection)
        {           
            byte[] toReturn = null;
            try
            {

                UTF8Encoding utf8encoder = new UTF8Encoding();
                string protectedString = PropertyListRepresentation;
                byte[] propertyListUTF8Data = utf8encoder.GetBytes(protectedString);


                CmsSignedDataGenerator generator = new CmsSignedDataGenerator();

                CmsProcessableByteArray data = new CmsProcessableByteArray(propertyListUTF8Data);

                X509Certificate2 signingCert = certificateCollection[0];

                Org.BouncyCastle.X509.X509Certificate x509Certificate = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(signingCert);

                IList certList = new System.Collections.ArrayList();
                certList.Add(x509Certificate);

                Org.BouncyCastle.X509.Store.IX509Store certs = Org.BouncyCastle.X509.Store.X509StoreFactory.Create(
                                        "Certificate/Collection",
                                        new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(certList));

                generator.AddCertificates(certs);

                AsymmetricCipherKeyPair assymetricKeyPair = Org.BouncyCastle.Security.DotNetUtilities.GetKeyPair(ConfigKitSettings.ApplicationKeyPair);
                generator.AddSigner(assymetricKeyPair.Private, x509Certificate, Org.BouncyCastle.Cms.CmsSignedGenerator.DigestSha1);

                CmsSignedData signedData = generator.Generate(data, true);

                toReturn = signedData.GetEncoded();

            }
            catch (Exception ex)
            {

                //There was an error while signing the profile.
		        String message = Application.Current.TryFindResource ("InvalidSigningCertMessage") as String;
		        // Message and caption are looked up as application resources, so the wording lives
		        // outside this class.
		        String caption = Application.Current.TryFindResource ("InvalidSigningCertCaption") as String;
		        MessageBoxButton button = MessageBoxButton.OK;
		        MessageBoxImage icon = MessageBoxImage.Warning;
                
		        MessageBox.Show (message, caption, button, icon);

                ConfigKitSettings.Log.ErrorException("While signing there was an exception: ", ex);
            }

            return toReturn;
        }
        
        /// <summary>
        /// Writes to a fixed folder under local application data, in a file named by UUID with the
        /// .mobileconfig extension. This is the same path Save uses, so signing replaces the
        /// unsigned copy. Nothing is written when signing returned null.
        /// </summary>
        public void SignWithCertificateCollectionAndSave(X509Certificate2Collection certificateCollection)
        {
            byte[] signedPropertyList = this.SignWithCertificateCollection(certificateCollection);
            
            if (signedPropertyList != null)
            {
                string base_dir = System.Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData);
                base_dir = base_dir + System.IO.Path.DirectorySeparatorChar + "Apple Computer" + System.IO.Path.DirectorySeparatorChar + "MobileDevice";
                String profiles_dir = base_dir + System.IO.Path.DirectorySeparatorChar + "Configuration Profiles";
                String savePath = profiles_dir + System.IO.Path.DirectorySeparatorChar + UUID.ToString() + ".mobileconfig";

                // Directory.CreateDirectory does nothing when the folder already exists, so no
                // existence check is needed.
                System.IO.Directory.CreateDirectory(profiles_dir);
                FileStream fs = new FileStream(savePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);


                try
                {
                    fs.Write(signedPropertyList, 0, signedPropertyList.Length);
                    fs.Flush();
                    // Assigned through the field, so no FileUri notification fires.
                    fileUri = new Uri(savePath);
                    // Makes AllowsSaving false, so later Save calls leave the signed file alone.
                    // The change notification also sets IsDirty through Payload_PropertyChanged.
                    IsSigned = true;
                }
                catch (Exception e)
                {
					String fmt = Application.Current.TryFindResource ("ErrorWritingCertFormatString") as String;
					String caption = Application.Current.TryFindResource ("ErrorWritingCertCaption") as String;
					String message = String.Format (fmt, e.Message);
					MessageBoxButton button = MessageBoxButton.OK;
					MessageBoxImage icon = MessageBoxImage.Warning;

					MessageBox.Show (message, caption, button, icon);
                    ConfigKitSettings.Log.ErrorException("While writing " + savePath + " there was an exception: ", e);
                }
                finally
                {
                    // The stream is closed whether or not the write succeeded.
                    fs.Close();
                }
            }
        }
        

		#region IDocument

		public bool AllowsSaving {
			// A signed profile is never rewritten in place; Save checks this before writing.
			get { return !IsSigned; }
		}
		
		private bool isDirty = false;
		public bool IsDirty {
			get { return isDirty;}
            // Set by edits through Payload_PropertyChanged and Payload_CollectionChanged, and
            // cleared by Save and at the end of InitializeWithDictionary.
            set { CheckPropertyChanged("IsDirty", ref isDirty, ref value ); }
		}
		
		private Uri fileUri;
		public Uri FileUri {
			get { return fileUri; }
            set
            {
                CheckPropertyChanged("FileUri", ref fileUri, ref value);
            }
		}

		public string FileExtension {
			get { return "mobileconfig"; }
		}

		public string DefaultFileName
		{
			get { return "Exported Mobile Configuration"; }
		}
		
		public string DefaultFileExtension
		{
			get { return "mobileconfig"; }
		}
		
		public string DefaultFileDialogFilter
		{
			get { return StringResources.ConfigurationDefaultFileDialogFilter; }
		}
		
		public IDocument CreateFromTemplate() {
			// Uses the embedded template through the parameterless constructor, so each new
			// document gets its own UUID and creation time.
			return new ConfigurationProfile();
		}
		
		/// <summary>
		/// Reads the XML plist from disk and takes the UUID first, falling back to the current UUID
		/// when PayloadUUID is missing. InitializeWithDictionary then replaces every collection and
		/// reparses. FileUri is set last, and its notification is ignored by the dirty handler.
		/// </summary>
		public void Load(Uri documentUri) {
			IDictionary<object, object> d = CFConverter.ManagedPropertyListFromXMLData(File.ReadAllBytes(documentUri.LocalPath));
			UUID = new Guid(StringForKey(d, kPayloadUUID, UUID.ToString()));
			InitializeWithDictionary(d);
			FileUri = documentUri;
		}
	
		public void Save() {
            // Does nothing when the profile is signed or has no unsaved changes.
            if (AllowsSaving && IsDirty)
            {
                ConfigKitSettings.Log.Debug("Saving :" + Identifier + UUID);
                string base_dir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                base_dir = base_dir + System.IO.Path.DirectorySeparatorChar + "Apple Computer" + System.IO.Path.DirectorySeparatorChar + "MobileDevice";
                String profiles_dir = base_dir + System.IO.Path.DirectorySeparatorChar + "Configuration Profiles";
                // Same UUID-based path as SignWithCertificateCollectionAndSave, so an unsigned
                // save overwrites the file for this profile.
                String savePath = profiles_dir + System.IO.Path.DirectorySeparatorChar + UUID.ToString() + ".mobileconfig";

                System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(profiles_dir);

                if (!d.Exists)
                {
                    d.Create();
                }

                String s = PropertyListRepresentation;
                // FileMode.Create truncates any existing file before writing.
                FileStream fs = new FileStream(savePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                // StreamWriter defaults to UTF-8 without a byte-order mark, and closing it also
                // closes fs.
                StreamWriter sw = new StreamWriter(fs);
                try
                {
                    sw.Write(s);
                }
                finally
                {
                    sw.Close();
                }

                // Assigned through the field, so no FileUri notification fires before the flag is
                // cleared.
                fileUri = new Uri(savePath);

                IsDirty = false;
            }
		}

		/// <summary>
		/// Exports a copy to the given path. A signed profile is exported by copying the file at
		/// FileUri byte for byte, overwriting the target; when FileUri is null nothing is written
		/// and no error is shown. An unsigned profile is serialized again. Neither branch changes
		/// FileUri or IsDirty.
		/// </summary>
		public void SaveTo(string filename) {
            if (IsSigned)
            {
                if (FileUri != null)
                {
                    System.IO.FileInfo f = new System.IO.FileInfo(FileUri.LocalPath);

                    try
                    {
                        // Copying rather than serializing again keeps the signature valid, because
                        // ToDictionary would rewrite identifiers and could change the bytes.
                        f.CopyTo(filename, true);
                    }
                    catch (Exception e)
                    {
                        ConfigKitSettings.Log.ErrorException("Tried to copy signed profile from " + f.FullName + " to " + filename + " and got an exception: ", e);

						String fmt = Application.Current.TryFindResource ("ErrorWritingCertFormatString") as String;
						String caption = Application.Current.TryFindResource ("ErrorWritingCertCaption") as String;
						String message = String.Format (fmt, e.Message);
						
						MessageBoxButton button = MessageBoxButton.OK;
						MessageBoxImage icon = MessageBoxImage.Warning;

						MessageBox.Show (message, caption, button, icon);
                    }
                    
                }
                
            }
            else
            {
                String s = PropertyListRepresentation;
                // FileMode.Create truncates the target; write exceptions are not caught here and
                // reach the caller.
                FileStream fs = new FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);
                try
                {
                    sw.Write(s);
                }
                finally
                {
                    sw.Close();
                }
            }
            
		}
		#endregion
        
        public override bool Equals(Object obj)
        {
            // Two instances with the same UUID are equal whatever their content; GetHashCode uses
            // the same UUID, so equal profiles hash alike.
            ConfigurationProfile otherConfig = obj as ConfigurationProfile;

            if (otherConfig == null)
            {
                return false;
            }

            return UUID == otherConfig.UUID;
        }

        public override int GetHashCode()
        {
            return UUID.GetHashCode();
        }
        
        /// <summary>
        /// Round-trips through ToDictionary and the dictionary constructor, so the clone holds only
        /// what serialization writes. It then strips a trailing number from the name and identifier
        /// and gives a new UUID to the profile and its VPN payloads; other payloads keep theirs.
        /// The clone is marked dirty so it gets saved.
        /// </summary>
        public object Clone()
        {
            IDictionary<Object, Object> d = ToDictionary();
            ConfigurationProfile clonedProfile = new ConfigurationProfile(d);
            // For example, "Office 2" becomes "Office" and "profile.id.3" becomes "profile.id".
            clonedProfile.DisplayName = RemoveLastNumber(clonedProfile.DisplayName);
            clonedProfile.Identifier = RemoveLastNumberFromIdentifier(clonedProfile.Identifier);
            clonedProfile.generateUUID();

            foreach (Payload payload in clonedProfile.VPNPayloads)
            {
                payload.generateUUID();
            }

            clonedProfile.IsDirty = true;
            clonedProfile.CreatedOn = System.DateTime.Now;
            return clonedProfile;
        }

		/// <summary>
		/// Each read builds a fresh template profile that shares only this Identifier, and signs it
		/// with the application certificate. Returns null when signing failed.
		/// </summary>
		public byte[] SignedRemovalProfileData {
			get {
				byte[] data = null;

				ConfigurationProfile removalProfile = new ConfigurationProfile();
				removalProfile.Identifier = Identifier;
			
				X509Certificate2Collection signingCertificates = new X509Certificate2Collection(new X509Certificate2(
					ConfigKitSettings.ApplicationCertificate));

				if (signingCertificates != null)
				{
					data = removalProfile.SignWithCertificateCollection(signingCertificates);
				}

				return data;
			}
		}

        private String RemoveLastNumber(String inString)
        {
            // Without a space, LastIndexOf returns -1, so start is 0 and the whole string is
            // tested.
            int start = inString.LastIndexOf(" ") + 1;
            String lastCharacters;
            try
            {
                // With start at most the length, this Substring cannot fail; a trailing space
                // yields an empty tail, and the string is returned unchanged.
                lastCharacters = inString.Substring(start, inString.Length - start);
            }
            catch(Exception e)
            {
                //something went wrong, just return the inString
                return inString;
            }

            if (!String.IsNullOrEmpty(lastCharacters))
            {
                try
                {
                    // Convert.ToInt32 follows int parsing: a leading sign and surrounding
                    // whitespace are accepted, while text that is not numeric or too large throws
                    // and leaves the string unchanged.
                    Convert.ToInt32(lastCharacters);
                    // Drops the space as well. "My Profile 3" gives start 11 and returns "My
                    // Profile". For an all-digit string with no space, such as "42", start - 1 is
                    // -1, Substring throws, and the catch returns it unchanged.
                    inString = inString.Substring(0, start - 1);
                }
                catch (Exception e)
                {
                    //End of string is not a number, just return the inString
                }
            }
            return inString;
        }

        private String RemoveLastNumberFromIdentifier(String inString)
        {
            // Same rule with '.' as the separator: "profile.id.3" gives "profile.id", while
            // "profile.id" stays unchanged because "id" does not parse.
            int start = inString.LastIndexOf(".") + 1;
            String lastCharacters;
            try
            {
                lastCharacters = inString.Substring(start, inString.Length - start);
            }
            catch (Exception e)
            {
                //something went wrong, just return the inString
                return inString;
            }

            if (!String.IsNullOrEmpty(lastCharacters))
            {
                try
                {
                    Convert.ToInt32(lastCharacters);
                    inString = inString.Substring(0, start - 1);
                }
                catch (Exception e)
                {
                    //End of string is not a number, just return the inString
                }
            }
            return inString;
        }

		//Documented pg. 14
		private bool validateRemovalPassword (ref String value)
		{
			// The setter ignores the return value, and the ref parameter is never modified; the
			// only effect is on InvalidPropertyNames, where a non-empty password removes the name
			// and an empty or null one adds it once.
			bool valid = false;
			if (value != null && value.Length > 0) {
				InvalidPropertyNames.Remove ("ProfileRemovalPassword");
				valid = true;
			} else if (!InvalidPropertyNames.Contains ("ProfileRemovalPassword")) {
				InvalidPropertyNames.Add ("ProfileRemovalPassword");
			}
			return valid;
		}
		//Documented pg 16
		private bool validateAutoRemovalDate (ref DateTime value)
		{
			bool valid = false;
			// Valid from tomorrow at 00:00 onward. Today is midnight, so a date later today is
			// still marked invalid.
			if (value >= System.DateTime.Today.AddDays (1.0)) {
				InvalidPropertyNames.Remove ("ProfileAutoRemovalDate");
				valid = true;
			} else if (!InvalidPropertyNames.Contains ("ProfileAutoRemovalDate")) {
				InvalidPropertyNames.Add ("ProfileAutoRemovalDate");
			}
			return valid;
		}
		//No documentation for interval, using the same as Date.
		private bool validateAutoRemovalInterval (ref double value)
		{
			bool valid = false;
			// The same threshold counted in days: 1.0 is valid, while 0.5 is marked invalid.
			if (value >= 1.0) {
				InvalidPropertyNames.Remove ("ProfileAutoRemovalInterval");
				valid = true;
			} else if (!InvalidPropertyNames.Contains ("ProfileAutoRemovalInterval")) {
				InvalidPropertyNames.Add ("ProfileAutoRemovalInterval");
			}
			return valid;
		}

	}
}
