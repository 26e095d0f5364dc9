using System;
using System.Collections.Generic;
using Com.Apple.CoreFoundation;
using System.Security.Cryptography.X509Certificates;

namespace Com.Apple.DTConfigKit
{
    #region RawIdentityPayload

    /// <summary>
    /// Provides the device identity.
    /// </summary>
    public class RawIdentityPayload : Payload
    {
        #region local constants
        /// <summary>
        /// The plist template containing raw Identity payload descriptor.
        /// </summary>
        public static string TemplatePlistName = @"Com.Apple.DTConfigKit.Resources.PHBRawIdentityContentTemplate.plist";

        /// <summary>
        /// The type of the raw identity payload.
        /// </summary>
        public static string kRawIdentityPayloadType = @"com.apple.security.rawidentity";
        #endregion

		#region creation

		/// <summary>
        /// Creates a raw identity payload with a dictionary.
        /// </summary>
        /// <param name="d">The preexisting dictionary</param>
        /// <returns>The new payload.</returns>
        public static RawIdentityPayload CreateWithDictionary(IDictionary<object, object> d)
        {
            // The parameterless constructor does no loading, so all content comes from d.
            RawIdentityPayload payload = new RawIdentityPayload();
            payload.InitializeWithDictionary(d);
            return payload;
        }

        /// <summary>
        /// Creates a raw identity payload with a certificate.
        /// </summary>
        /// <param name="cert">The certificate to use.</param>
        /// <returns>The new payload.</returns>
        public static RawIdentityPayload CreateWithCertificate(X509Certificate2 cert)
        {
            RawIdentityPayload payload = new RawIdentityPayload();
            payload.InitializeWithCertificate(cert);
            return payload;
        }

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>A new object with the same properties and contents.</returns>
        public override object Clone()
        {
            // The clone is a round trip through the dictionary. Only what ToDictionary writes
            // carries over to the copy.
            return RawIdentityPayload.CreateWithDictionary(this.ToDictionary());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RawIdentityPayload"/> class.
        /// </summary>
        public RawIdentityPayload() 
        {
        }
		#endregion

        #region initialization
        /// <summary>
        /// Initializes the contents of this instance with the specified dictionary.
        /// </summary>
        /// <param name="d">The dictionary</param>
        public void InitializeWithDictionary(IDictionary<object, object> d)
        {
            base.InitializeWithDictionary(d);
            // The stored UUID is re-parsed from its string form. A string that is not in GUID
            // format makes the Guid constructor throw FormatException.
            if (d.ContainsKey(kPayloadUUID))
            {
                UUID = new System.Guid(d[kPayloadUUID].ToString());
            }
            mIdentityData = ByteArrayForKey(d, kPayloadContent, null);
        }
		#endregion

        /// <summary>
        /// Initializes the content of this instance with the specified certificate.
        /// </summary>
        /// <param name="cert">The certificate</param>
        public void InitializeWithCertificate(System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            Initialize();
            mIdentityData = cert.Export(X509ContentType.Pkcs12);
        }



        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {

            // The template loaded from the embedded resource gives the starting content.
            IDictionary<object, object> d = GetResourcePlistNamed(TemplatePlistName);

            
            InitializeWithDictionary(d);
        }


        /// <summary>
        /// Returns a dictionary representing the payload.
        /// </summary>
        /// <remarks>
        /// This method is used internally.
        /// </remarks>
        /// <returns>A dictionary describing the payload</returns>
        public override IDictionary<object, object> ToDictionary()
        {
            IDictionary<object, object> d = base.ToDictionary();

            // The display name and description are always replaced with fixed text. Any values
            // from the base or the source dictionary are dropped here.
            if (d.ContainsKey(kPayloadDisplayName))
            {
                d.Remove(kPayloadDisplayName);
            }
            d.Add(kPayloadDisplayName, @"Raw Identity ( )");


            if (d.ContainsKey(kPayloadDescription))
            {
                d.Remove(kPayloadDescription);
            }
            d.Add(kPayloadDescription, @"Provides raw identity for the device.");
            // The type is added without a removal check, so the base dictionary must not already
            // contain kPayloadType.
            d.Add(kPayloadType, kRawIdentityPayloadType);
            if (mIdentityData != null)
            {
                d.Add(kPayloadContent, mIdentityData);
            }
            
            return d;
        }

        byte[] mIdentityData;

        /// <summary>
        /// Gets the suffix to append to the dictionary UUID.
        /// </summary>
        /// <value>The suffix.</value>
        public override string IdentifierSuffix
        {
            get
            {
                return @"rawidentity";
            }
        }
    }
    #endregion
}
