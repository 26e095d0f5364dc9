using System;
using System.Collections.Generic;
using Com.Apple.CoreFoundation;

namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Payload targeted for passcode policy settings.
	/// </summary>
	public class PasswordPayload : Payload
	{
		static String kPINRequired = "forcePIN";
		static String kPINAllowSimple = "allowSimple";
		static String kPINRequireAlphanumeric = "requireAlphanumeric";
		static String kPINMinLength = "minLength";
		static String kPINMinComplex = "minComplexChars";
		static String kPINMaxFailedAttempts = "maxFailedAttempts";
		static String kPINMaxPINAgeInDays = "maxPINAgeInDays";
		static String kPINMaxInactivity = "maxInactivity";
		static String kPINHistory = "pinHistory";
		static String kMaxGracePeriod = "maxGracePeriod";
		
		static String TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBPasswordContentTemplate.plist";
		
		bool forcePIN;
		bool allowSimple;
		int minimumComplexCharacters;
		bool requireAlphaNumeric;
		int maximumFailedAttempts;
		int minimumLength;
		int maximumInactivity;
		int maximumPINAgeInDays;
		int pinHistory;
		int mDeviceLockGracePeriod = 0;

		/// <summary>
		/// Returns every policy field except ForcePIN to its unset value; zero, or -1 for the grace
		/// period, means "not written" when serializing.
		/// </summary>
		void ResetValues()
		{
			AllowSimple = false;
			MinimumComplexCharacters = 0;
			RequireAlphaNumeric = false;
			MaximumFailedAttempts = 0;
			MinimumLength = 0;
			MaximumInactivity = 0;
			MaximumPINAgeInDays = 0;
			PinHistory = 0;
			mDeviceLockGracePeriod = -1;
		}

		
		/// <summary>
		/// Gets or sets the require PIN.
		/// </summary>
		/// <value><c>true</c> if require PIN; otherwise, <c>false</c>.</value>
		public bool ForcePIN
		{
			get
			{
				return this.forcePIN;
			}
			set
			{
				CheckPropertyChanged<bool>("ForcePIN", ref this.forcePIN, ref value);
				// Turning the PIN off clears every other rule, so stale limits are never kept.
				// Turning it on enables simple passcodes by default.
				if (!forcePIN)
				{
					ResetValues();
				}
				else
				{
					AllowSimple = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the allow simple.
		/// </summary>
		/// <value><c>true</c> if allow simple; otherwise, <c>false</c>.</value>
		public bool AllowSimple
		{
			get
			{
				return this.allowSimple;
			}
			set
			{
				CheckPropertyChanged<bool>("AllowSimple", ref this.allowSimple, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the minimum number of complex characters.
		/// </summary>
		/// <value>The minimum number of complex characters.</value>
		public int MinimumComplexCharacters
		{
			get
			{
				return this.minimumComplexCharacters;
			}
			set
			{
				CheckPropertyChanged<int>("MinimumComplexCharacters", ref this.minimumComplexCharacters, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the require alpha numeric.
		/// </summary>
		/// <value><c>true</c> if alpha numeric; otherwise, <c>false</c>.</value>
		public bool RequireAlphaNumeric
		{
			get
			{
				return this.requireAlphaNumeric;
			}
			set
			{
				CheckPropertyChanged<bool>("RequireAlphaNumeric", ref this.requireAlphaNumeric, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the maximum failed attempts.
		/// </summary>
		/// <value>The maximum failed attempts.</value>
		public int MaximumFailedAttempts
		{
			get
			{
				return this.maximumFailedAttempts;
			}
			set
			{
				CheckPropertyChanged<int>("MaximumFailedAttempts", ref this.maximumFailedAttempts, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the minimum length.
		/// </summary>
		/// <value>The minimum length.</value>
		public int MinimumLength
		{
			get
			{
				return this.minimumLength;
			}
			set
			{
				CheckPropertyChanged<int>("MinimumLength", ref this.minimumLength, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the maximum inactivity.
		/// </summary>
		/// <value>The maximum inactivity.</value>
		public int MaximumInactivity
		{
			get
			{
				return this.maximumInactivity;
			}
			set
			{
				CheckPropertyChanged<int>("MaximumInactivity", ref this.maximumInactivity, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the maximum PIN age in days.
		/// </summary>
		/// <value>The maxim PIN age in days.</value>
		public int MaximumPINAgeInDays
		{
			get
			{
				return this.maximumPINAgeInDays;
			}
			set
			{
				CheckPropertyChanged<int>("MaximumPINAgeInDays", ref this.maximumPINAgeInDays, ref value);
			}
		}

		/// <summary>
		/// Gets or sets the PIN history length.
		/// </summary>
		/// <value>The PIN history length.</value>
		public int PinHistory
		{
			get
			{
				return this.pinHistory;
			}
			set
			{
				CheckPropertyChanged<int>("PinHistory", ref this.pinHistory, ref value);
			}
		}

		/// <summary>
		/// A value of -1 means no grace period is set; 0 and above are written out.
		/// </summary>
		public int DeviceLockGracePeriod
		{
			get
			{
				return this.mDeviceLockGracePeriod;
			}
			set
			{
				CheckPropertyChanged<int>("DeviceLockGracePeriod", ref this.mDeviceLockGracePeriod, ref value);
			}
		}
		
		#region Identitity
		
		public override string IdentifierSuffix {
			get {
				return "passcode";
			}
		}
		#endregion
		
		#region Init
		public PasswordPayload()
		{
			// A new payload starts from the embedded template plist rather than from empty values.
			IDictionary<Object, Object> dictionaryFromFile = GetResourcePlistNamed(TemplatePlistName);
			this.InitializeWithDictionary(dictionaryFromFile);
		}
		
		public PasswordPayload(IDictionary<Object, Object> payloadDictionary) : base(payloadDictionary)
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
			
			// The stored value is read and then overridden, so a loaded payload always ends up
			// forcing a PIN, and ResetValues never runs during load.
			this.ForcePIN = this.BooleanForKey(payloadDictionary, kPINRequired, true);
			// The PIN is always forced.
			this.ForcePIN = true;
			// This must come after ForcePIN, because setting ForcePIN to true also sets
			// AllowSimple to true.
			this.AllowSimple = this.BooleanForKey(payloadDictionary, kPINAllowSimple, true);
			this.MinimumComplexCharacters = this.IntForKey(payloadDictionary, kPINMinComplex, 0);
			this.RequireAlphaNumeric = this.BooleanForKey(payloadDictionary, kPINRequireAlphanumeric, false);
			this.MaximumFailedAttempts = this.IntForKey(payloadDictionary, kPINMaxFailedAttempts, 0);
			// Values above 10 are capped. For example, 15 in the file loads as 10. Zero or
			// negative values pass through and are then left out on save.
			if (this.MaximumFailedAttempts > 10)
			{
				this.MaximumFailedAttempts = 10;	
			}
			this.MinimumLength = this.IntForKey(payloadDictionary, kPINMinLength, 0);
			this.MaximumInactivity = this.IntForKey(payloadDictionary, kPINMaxInactivity, 0);
			this.MaximumPINAgeInDays = this.IntForKey(payloadDictionary, kPINMaxPINAgeInDays, 0);
			this.PinHistory = this.IntForKey(payloadDictionary, kPINHistory, 0);
			// A missing key becomes -1, which ToDictionary treats as "no grace period".
			this.DeviceLockGracePeriod = this.IntForKey(payloadDictionary, kMaxGracePeriod, -1);
		}
		
		/// <summary>
		/// Serializes into a dictionary.
		/// </summary>
		/// <returns>The dictionary.</returns>
		public override IDictionary<Object, Object> ToDictionary()
		{
			IDictionary<Object, Object> serializedDictionary = base.ToDictionary();
			
			// Override these for our purposes
			if (serializedDictionary.ContainsKey(kPayloadDisplayName))
			{
				serializedDictionary.Remove(kPayloadDisplayName);
			}
			serializedDictionary.Add(kPayloadDisplayName, "Passcode");
			if (serializedDictionary.ContainsKey(kPayloadDescription))
			{
				serializedDictionary.Remove(kPayloadDescription);
			}
			serializedDictionary.Add(kPayloadDescription, "Configures security-related items.");
			// Add is used without a check, so the base dictionary must not already hold this key.
			serializedDictionary.Add(kPayloadType, "com.apple.mobiledevice.passwordpolicy");
			
			serializedDictionary.Add(kPINRequired, this.ForcePIN);
			// Each rule is written only when it differs from its unset value (0, false or -1), so
			// the output carries only active restrictions.
			if (this.ForcePIN)
			{
				serializedDictionary.Add(kPINAllowSimple, this.AllowSimple);
				if (this.MinimumLength > 0)
				{
					serializedDictionary.Add(kPINMinLength, this.MinimumLength);
				}
				if (this.MaximumInactivity > 0)
				{
					serializedDictionary.Add(kPINMaxInactivity, this.MaximumInactivity);
				}
				if (this.PinHistory > 0)
				{
					serializedDictionary.Add(kPINHistory, this.PinHistory);
				}
				if (this.DeviceLockGracePeriod > -1)
				{
					serializedDictionary.Add(kMaxGracePeriod, this.DeviceLockGracePeriod);
				}
				if (this.MinimumComplexCharacters > 0)
				{
					serializedDictionary.Add(kPINMinComplex, this.MinimumComplexCharacters);
				}
				if (this.RequireAlphaNumeric)
				{
					serializedDictionary.Add(kPINRequireAlphanumeric, this.RequireAlphaNumeric);
				}
				if (this.MaximumFailedAttempts > 0)
				{
					serializedDictionary.Add(kPINMaxFailedAttempts, this.MaximumFailedAttempts);
				}
				if (this.MaximumPINAgeInDays > 0)
				{
					serializedDictionary.Add(kPINMaxPINAgeInDays, this.MaximumPINAgeInDays);
				}
			}
			return serializedDictionary;
		}
		#endregion

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="PasswordPayload"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="PasswordPayload"/>.</returns>
		public override string ToString()
		{
			return base.ToString() + "\nPasswordPayload: \n\tForce PIN: " + forcePIN.ToString() + "\n\tAllow Simple: " + allowSimple.ToString() + 
				"\n\tMinimum Complex Characters: " + minimumComplexCharacters.ToString() + "\n\tRequire Alphanumeric: " + requireAlphaNumeric.ToString() + 
				"\n\tMaximum Failed Attempts: " + maximumFailedAttempts.ToString() + "\n\tMinimum Length: " + minimumLength.ToString() +
				"\n\tMaximum Inactivity: " + maximumInactivity.ToString() + "\n\tMaximum PIN Age (days): " + maximumPINAgeInDays.ToString() +
				"\n\tPIN History: " + pinHistory.ToString() + "\n\tGrace Period: " + DeviceLockGracePeriod.ToString();
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="PasswordPayload"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="PasswordPayload"/>.</param>
		/// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
		/// <see cref="PasswordPayload"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			IDictionary<Object, Object> dictionary = this.ToDictionary();
			String myPlistString = CFConverter.XMLStringFromManagedPropertyList(dictionary);
			PasswordPayload payload = obj as PasswordPayload;
			if (payload != null)
			{
				IDictionary<Object, Object> payloadDictionary = payload.ToDictionary();
				String payloadString = CFConverter.XMLStringFromManagedPropertyList(payloadDictionary);
				return myPlistString.Equals(payloadString);
			}
			return false;
		}
	}
}
