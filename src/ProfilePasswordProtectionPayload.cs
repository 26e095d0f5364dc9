using System;
using System.Collections.Generic;
using Com.Apple.CoreFoundation;


namespace Com.Apple.DTConfigKit
{
    #region ProfilePasswordProtectionPayload

    /// <summary>
    /// Provides password protection to remove a profile.
    /// </summary>
    /// <remarks>
    /// The profile removal payload provides a profile removal password for a specific profile.  By configuring a removal profile, the device will prompt for the password if the user attempts to remove the profile; profiles that have this payload that have no password will not be removable at all as the device will be unable to perform any kind of removal.  It is highly recommended to include a removal password to avoid complications in these case.
    /// </remarks>
    public class ProfilePasswordProtectionPayload : Payload
    {
        #region public constants
        /// <summary>
        /// The type of the ProfilePasswordProtection payload
        /// </summary>
        public static string kProfileRemovalPasswordType = @"com.apple.profileRemovalPassword";

        /// <summary>
        /// The removal password key-value.
        /// </summary>
        public static string kProfileRemovalPassword = @"RemovalPassword";
        #endregion

            #region private properties
        private string _profilePassword;
        #endregion

        #region proprty setters
        /// <summary>
        /// <c>ProfilePassword</c> property.
        /// </summary>
        public string ProfilePassword
        {
            get { return _profilePassword; }
            set { CheckPropertyChanged<string>("ProfilePassword", ref _profilePassword, ref value); }
        }
        #endregion
      

        /// <summary>
        /// Creates a dictionary representing this object.
        /// </summary>
        /// <returns>Dictionary of this object</returns>
        public override IDictionary<object, object> ToDictionary()
        {
            IDictionary<object, object> result = base.ToDictionary();
            
            // An empty or null password is not written. Reading it back gives null, so "" and null
            // compare equal.
            if (ProfilePassword != null && ProfilePassword.Length > 0)
            {
                result.Add(kProfileRemovalPassword, ProfilePassword);
            }

            // The type is added without a removal check, so the base dictionary must not already
            // contain kPayloadType.
            result.Add(kPayloadType, kProfileRemovalPasswordType);
            
            return result;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePasswordProtectionPayload"/> class.
        /// </summary>
        public ProfilePasswordProtectionPayload()
            : base()
        {
            // An empty dictionary means every field takes its default, and the password starts as
            // null.
            IDictionary<object, object> result = new Dictionary<object, object>();
            InitializeWithDictionary(result);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProfilePasswordProtectionPayload"/> class with a preexisting content.
        /// </summary>
        /// <param name="d">The content</param>
        public ProfilePasswordProtectionPayload(IDictionary<object, object> d)
            : base(d)
        {
            InitializeWithDictionary(d);
        }

        /// <summary>
        /// Resets the content of this instance to the parsed results of the specified dictionary.
        /// </summary>
        /// <param name="d">The parsed results of this payload</param>
        public void InitializeWithDictionary( IDictionary<object, object>d )
        {
            base.InitializeWithDictionary(d);

            #region parse

            // The default is null, so a dictionary without a removal password leaves
            // ProfilePassword null rather than empty.
            this.ProfilePassword = StringForKey(d, kProfileRemovalPassword, null);

            #endregion
        }

        /// <summary>
        /// Gets the suffix to append to the dictionary UUID.
        /// </summary>
        /// <value>The suffix.</value>
        public override string IdentifierSuffix
        {
            get
            {
                // This suffix is appended to the payload UUID to form the identifier.
                return @"passcodepolicy";
            }
        }

        #region equality and description

        public override bool Equals(object obj)
        {
            // Generate a string representation of this object, then one of the other object and compare
            IDictionary<object, object> thisDict = this.ToDictionary();
            // Equality compares the serialized XML, so the password and every base field written
            // by ToDictionary all count.
            string thisString = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(thisDict);

            ProfilePasswordProtectionPayload otherObject = obj as ProfilePasswordProtectionPayload;
            if (otherObject != null)
            {
                IDictionary<object, object> otherDict = otherObject.ToDictionary();
                string otherString = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(otherDict);

                return thisString.Equals(otherString);
            }

            return false;
        }

        #endregion

    }
        #endregion
}
