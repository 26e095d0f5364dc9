/*
 * Reads and writes SCEP certificate-enrollment payloads and tracks which user-editable fields hold
 * invalid values. Setting up a payload, whether from the bundled template plist or from a supplied
 * dictionary, runs InitializeWithDictionary. It sets defaults, then reads the nested
 * PayloadContent dictionary, turning fingerprint bytes into hex text, the key-usage bitmask into
 * two booleans and the nested subject lists into one comma-joined string. Property setters run
 * validators that add or remove the property's name in InvalidPropertyNames, and ToDictionary
 * rebuilds the nested content from the properties. Equals compares two payloads by the XML plist
 * text of their ToDictionary output.
 */
using Com.Apple.CoreFoundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Com.Apple.DTConfigKit
{
    /// <summary>
    /// Payload object for com.apple.security.scep payloads.
    /// </summary>
    public class SCEPPayload : Payload
    {
        /// <summary>
        /// The name of the template to load for this payload
        /// </summary>
        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBSCEPContentTemplate.plist";
        /// <summary>
        /// SCEP payload type
        /// </summary>
        public static string kSCEPPayloadType = "com.apple.security.scep";

        /// <summary>
        /// Keys inside the nested PayloadContent dictionary, not at the payload's top level. The
        /// "Key Type" and "Key Usage" keys contain a space.
        /// </summary>
        private static string kMCSCEPUrlKey = "URL";
        private static string kMCSCEPNameKey = "Name";
        private static string kMCSCEPSubjectKey = "Subject";
        private static string kMCSCEPChallengeKey = "Challenge";
        private static string kMCSCEPKeySizeKey = "Keysize";
        private static string kMCSCEPKeyTypeKey = "Key Type";
        private static string kMCSCEPKeyUsageKey = "Key Usage";
        private static string kMCSCEPCAFingerprint = "CAFingerprint";
        private static string kMCSCEPSubjectAltName = "SubjectAltName";
        private static string kMCSCEPNTPrincipalName = "ntPrincipalName";
        private static string kMCSCEPRetriesKey = "Retries";
        private static string kMCSCEPRetryDelayKey = "RetryDelay";

        /// <summary>
        /// Bit flags for the "Key Usage" integer. Only DigitalSignature (1) and KeyEncipherment (4)
        /// are read or written in this class. ContentCommitment shares NonRepudiation's value 2,
        /// and 1 &lt;&lt; 31 on an int sets the sign bit, giving int.MinValue.
        /// </summary>
        private enum PHBSCEPKeyUsageType : int
        {
            kSecKeyUsageDigitalSignature = 1 << 0,
            kSecKeyUsageNonRepudiation = 1 << 1,
            kSecKeyUsageContentCommitment = kSecKeyUsageNonRepudiation,
            kSecKeyUsageKeyEncipherment = 1 << 2,
            kSecKeyUsageDataEncipherment = 1 << 3,
            kSecKeyUsageKeyAgreement = 1 << 4,
            kSecKeyUsageKeyCertSign = 1 << 5,
            kSecKeyUsageCRLSign = 1 << 6,
            kSecKeyUsageEncipherOnly = 1 << 7,
            kSecKeyUsageDecipherOnly = 1 << 8,
            kSecKeyUsageCritical = 1 << 31
        }

        public override string IdentifierSuffix { get { return "scep"; } }

        #region Properties & Member Variables

        private SCEPSubjectAltNameType mSubjectAltNameType;
        /// <summary>
        /// Type of value to use when setting SCEPSubjectAltName value.
        /// Optional. Default is none.
        /// </summary>
        public SCEPSubjectAltNameType SubjectAltNameType
        {
            get
            {
                return (mSubjectAltNameType);
            }
            set
            {
                // The new type is stored first. Choosing None then blanks SubjectAltName, so no
                // old alt-name text stays behind the None setting.
                this.CheckPropertyChanged("SubjectAltNameType", ref mSubjectAltNameType, ref value);
                if (value == SCEPSubjectAltNameType.None)
                {
                    this.SubjectAltName = "";
                }
            }
        }

        private string mSubjectAltName;
        /// <summary>
        /// String to use when setting SCEPSubjectAltName value.
        /// Optional. Default is no value.
        /// </summary>
        public string SubjectAltName
        {
            get
            {
                return (mSubjectAltName);
            }
            set
            {
                this.CheckPropertyChanged("SubjectAltName", ref mSubjectAltName, ref value);
            }
        }

        /// <summary>
        /// Written out only when SubjectAltNameType is not None and SubjectAltName is non-empty. It
        /// goes into the same alt-name dictionary under "ntPrincipalName".
        /// </summary>
        private string mNTPrincipalName;
        /// <summary>
        /// String to use when setting SCEPSubjectAltName value.
        /// Optional. Default is no value.
        /// </summary>
        public string NTPrincipalName
        {
            get
            {
                return (mNTPrincipalName);
            }
            set
            {
                this.CheckPropertyChanged("NTPrincipalName", ref mNTPrincipalName, ref value);
            }
        }

        private string mUrl;
        /// <summary>
        /// SCEP server URL
        /// Required value
        /// </summary>
        public string URL
        {
            get
            {
                return (mUrl);
            }
            set
            {
                // The return value is ignored, so an empty or null URL is still stored. Its
                // invalid state is recorded only through InvalidPropertyNames.
                this.validateURL(ref value);
                this.CheckPropertyChanged<String>("URL", ref this.mUrl, ref value);
            }
        }

        private string mName;
        /// <summary>
        /// SCEP account name.
        /// Required value
        /// </summary>
        public string Name
        {
            get
            {
                return (mName);
            }
            set
            {
                this.validateName(ref value);

                // The name is copied into DisplayName before it is stored, so the two stay in step
                // whenever Name changes.
                this.DisplayName = value;

                this.CheckPropertyChanged<String>("Name", ref this.mName, ref value);
            }
        }

        private string mSubject;
        /// <summary>
        /// URL-encoded subject name.
        /// ie: "OU=Hollywood+CN=Grumpy"
        /// </summary>
        public string Subject
        {
            get
            {
                return (mSubject);
            }
            set
            {
                // An empty subject passes. A non-empty one is flagged when SubjectToDictionary
                // finds no "oid=value" term in it, but it is stored either way.
                this.validateSubject(ref value);
                this.CheckPropertyChanged<String>("Subject", ref this.mSubject, ref value);
            }
        }

        private string mChallenge;
        /// <summary>
        /// Challenge password response value
        /// </summary>
        public string Challenge
        {
            get
            {
                return (mChallenge);
            }
            set
            {
                this.CheckPropertyChanged<String>("Challenge", ref this.mChallenge, ref value);
            }
        }

        /// <summary>
        /// Maps to bit 1 of the "Key Usage" integer, both on reading and in ToDictionary.
        /// </summary>
        private bool mUseAsDigitalSignature;
        public bool UseAsDigitalSignature
        {
            get
            {
                return (mUseAsDigitalSignature);
            }
            set
            {
                this.CheckPropertyChanged<Boolean>("UseAsDigitalSignature", ref this.mUseAsDigitalSignature, ref value);
            }
        }

        /// <summary>
        /// Maps to bit 4 of the "Key Usage" integer, both on reading and in ToDictionary.
        /// </summary>
        private bool mUseAsKeyEncipherment;
        public bool UseAsKeyEncipherment
        {
            get
            {
                return (mUseAsKeyEncipherment);
            }
            set
            {
                this.CheckPropertyChanged<Boolean>("UseAsKeyEncipherment", ref this.mUseAsKeyEncipherment, ref value);
            }
        }

        private int mKeySizeInBits;
        /// <summary>
        /// Key size - in Bits - to use
        /// </summary>
        public int KeySize
        {
            get
            {
                return (mKeySizeInBits);
            }
            set
            {
                this.CheckPropertyChanged<Int32>("KeySize", ref this.mKeySizeInBits, ref value);
            }
        }

        private string mFingerPrint;
        /// <summary>
        /// Optional fingerprint of the CA certificate that will be
        /// issuing certificates to this client.
        /// 
        /// NOTE: Represented as HEX string, min 16 bytes (32 chars)
        /// </summary>
        public string Fingerprint
        {
            get
            {
                return (mFingerPrint);
            }
            set
            {
                // Stored as uppercase hex text with no separators. It is converted to and from the
                // byte form used in the plist by ToHexString and ToByteArray.
                this.validateFingerprint(ref value);
                this.CheckPropertyChanged<String>("Fingerprint", ref this.mFingerPrint, ref value);
            }
        }

        private int mRetries;
        /// <summary>
        /// Number of times to attempt retry on failure. Min value 1.
        /// </summary>
        public int Retries
        {
            get
            {
                return (mRetries);
            }
            set
            {
                // Values below 1 are still stored, but "Retries" stays in InvalidPropertyNames
                // until a value of 1 or more is set.
                this.validateRetries(ref value);
                this.CheckPropertyChanged<Int32>("Retries", ref this.mRetries, ref value);
            }
        }

        private int mRetryDelay;
        /// <summary>
        /// Time, in seconds, between retry attempts.
        /// </summary>
        public int RetryDelay
        {
            get
            {
                return (mRetryDelay);
            }
            set
            {
                // Zero is allowed here; only negative delays are flagged.
                this.validateRetryDelay(ref value);
                this.CheckPropertyChanged<Int32>("RetryDelay", ref this.mRetryDelay, ref value);
            }
        }

        #endregion
        #region Initializer & Property Overrides

        /// <summary>
        /// Creates an instance of the payload with default values.
        /// </summary>
        public SCEPPayload()
        {
            // The embedded template dictionary goes through the same reading path as a
            // caller-supplied dictionary, so template defaults and saved payloads are handled
            // alike.
            IDictionary<object, object> lContentTemplate = GetResourcePlistNamed(TemplatePlistName);
            this.InitializeWithDictionary(lContentTemplate);
        }

        /// <summary>
        /// Initializes a new SCEPPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be utilized at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public SCEPPayload(IDictionary<object,object> aDictionary)
            : base(aDictionary)
        {
            // The base constructor has already consumed the dictionary. InitializeWithDictionary
            // also calls the base initializer, so the base reads the same dictionary twice.
            this.InitializeWithDictionary(aDictionary);
        }

        /// <summary>
        /// Initializes a new SCEPPayload instance with the supplied dictionary
        /// as its contents.
        /// For testing/debugging purposes only, not to be utilized at customer sites.
        /// </summary>
        /// <param name="aDictionary">
        /// The dictionary object to use to initialize the receiver.
        /// </param>
        public void InitializeWithDictionary(IDictionary<object,object> aDictionary)
        {
            base.InitializeWithDictionary(aDictionary);
            // Defaults are assigned through the setters, so the validators run. Blank URL and Name
            // put "URL" and "Name" into InvalidPropertyNames until real values arrive.
            this.KeySize = 1024;
            this.Subject = "";
            this.URL = "";
            this.Name = "";
            this.Challenge = "";
            this.Retries = 3;
            this.RetryDelay = 10;

            // Without a PayloadContent entry, every property keeps the defaults set just above.
            if (aDictionary.ContainsKey(kPayloadContent))
            {
                IDictionary<object,object> lScepContent = aDictionary[kPayloadContent] as IDictionary<object,object>;

                this.URL = this.StringForKey(lScepContent, kMCSCEPUrlKey, "");
                this.Name = this.StringForKey(lScepContent, kMCSCEPNameKey, "");
                this.Challenge = this.StringForKey(lScepContent, kMCSCEPChallengeKey, "");
                // The defaults passed here match the ones above, so a content dictionary that
                // omits a key leaves it unchanged.
                this.KeySize = this.IntForKey(lScepContent, kMCSCEPKeySizeKey, 1024);
                this.Retries = this.IntForKey(lScepContent, kMCSCEPRetriesKey, 3);
                this.RetryDelay = this.IntForKey(lScepContent, kMCSCEPRetryDelayKey, 10);
                // The fingerprint is stored as raw bytes. For example, bytes {0x0A, 0xFF} become
                // "0AFF". When the key is absent, the Fingerprint setter is not called and the
                // field keeps its earlier value.
                byte[] fingerPrint = this.ByteArrayForKey(lScepContent, kMCSCEPCAFingerprint, null);
                if (fingerPrint != null)
                {
                    this.Fingerprint = ToHexString(fingerPrint);
                }

                // The bitmask is split into two flags. For example, 5 sets both, 1 sets only the
                // signature flag, and the default 0 clears both. Other bits are dropped, so
                // ToDictionary cannot restore them.
                int keyUsage = this.IntForKey(lScepContent, kMCSCEPKeyUsageKey, 0);
                this.UseAsDigitalSignature = ((keyUsage & (int)PHBSCEPKeyUsageType.kSecKeyUsageDigitalSignature) == (int)PHBSCEPKeyUsageType.kSecKeyUsageDigitalSignature);
                this.UseAsKeyEncipherment = ((keyUsage & (int)PHBSCEPKeyUsageType.kSecKeyUsageKeyEncipherment) == (int)PHBSCEPKeyUsageType.kSecKeyUsageKeyEncipherment);

                // Subject is a list of terms, and each term is a list of [oid, value] lists. Every
                // pair with at least two items is joined as oid=value with commas. For example,
                // [[["O","Example"]],[["CN","Device"]]] becomes "O=Example,CN=Device". Pairs with
                // fewer than two items are skipped.
                string lSubject = "";
                if (lScepContent.ContainsKey(kMCSCEPSubjectKey))
                {
                    var lSubjectList = lScepContent[kMCSCEPSubjectKey] as IList<object>;
                    if (lSubjectList != null)
                    {
                        foreach (IList<object> term in lSubjectList)
                        {
                           foreach (IList<object> oidAndValue in term)
                            {

                                if (oidAndValue.Count > 1)
                                {
                                    if (lSubject.Length > 0)
                                    {
                                        lSubject += ",";
                                    }
                                    lSubject += (string)oidAndValue[0];
                                    lSubject += "=";
                                    lSubject += (string)oidAndValue[1];
                                }
                            }
                        }
                    }
                }
                    // Assigned even when the content has no subject. An empty string is a valid
                    // subject, so this also clears any earlier "Subject" flag.
                    this.Subject = lSubject;

                    // The first key found wins, checked in this order: rfc822Name, then dNSName,
                    // then uniformResourceIdentifier. If none is present, SubjectAltNameType is
                    // not touched, but NTPrincipalName is still read.
                    if (lScepContent.ContainsKey(kMCSCEPSubjectAltName))
                    {
                        var lAlternatesDictionary = lScepContent[kMCSCEPSubjectAltName] as IDictionary<object, object>;
                        SCEPSubjectAltNameType lAltType = SCEPSubjectAltNameType.None;
                        string lAltTypeValueString = "";
                        if (lAlternatesDictionary.ContainsKey("rfc822Name"))
                        {
                            lAltTypeValueString = "rfc822Name";
                            lAltType = SCEPSubjectAltNameType.RFC822Name;
                        }
                        else if (lAlternatesDictionary.ContainsKey("dNSName"))
                        {
                            lAltTypeValueString = "dNSName";
                            lAltType = SCEPSubjectAltNameType.DNSName;
                        }
                        else if (lAlternatesDictionary.ContainsKey("uniformResourceIdentifier"))
                        {
                            lAltTypeValueString = "uniformResourceIdentifier";
                            lAltType = SCEPSubjectAltNameType.URI;
                        }
                        if (lAltTypeValueString.Length > 0)
                        {
                            this.SubjectAltNameType = lAltType;
                            this.SubjectAltName = this.StringForKey(lAlternatesDictionary, lAltTypeValueString, "");
                        }

                        this.NTPrincipalName = this.StringForKey(lAlternatesDictionary, kMCSCEPNTPrincipalName, "");
                    }
                    // Removing the consumed content changes the caller's dictionary. Running
                    // InitializeWithDictionary again on the same dictionary finds no
                    // PayloadContent and keeps the defaults.
                    aDictionary.Remove(kPayloadContent);
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Turns a subject string back into the nested shape that InitializeWithDictionary reads.
        /// Each match becomes a one-pair term [[oid, value]]. For example, "CN=Device, O=Example"
        /// yields [[["CN","Device"]],[["O","Example"]]].
        /// </summary>
        private IList<object> SubjectToDictionary(string subject)
        {
            IList<object> allTerms = new List<object>();

            // Case-insensitive. An oid may hold letters, digits and dots. A value may also hold
            // spaces, $, {, }, _ and -. A character outside these sets ends the value, and
            // trailing spaces or commas are taken into the match.
            Regex lTermsRegex = new Regex(@"[a-z0-9.]*\s*=\s*[a-z${}_\-0-9\s.]*[\s,]*", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            for (Match lTermMatch = lTermsRegex.Match(subject); lTermMatch.Success; lTermMatch = lTermMatch.NextMatch())
            {
                IList<object> oIDsWithValues = new List<object>();

                IList<object> oidAndValue = new List<object>();
                // Neither character class allows '=', so each match has exactly one '='. The text
                // splits into the oid part and the value part.
                string[] assign = lTermMatch.Value.Split('=');
                if (assign.Count() > 1)
                {
                    /* Make sure we do not get any whitespace around the oid or value.
                     Use one character in a string for possible more than one occurance */
                    string trim = ", ";

                    oidAndValue.Add(assign[0].Trim(trim.ToCharArray()));
                    oidAndValue.Add(assign[1].Trim(trim.ToCharArray()));

                    oIDsWithValues.Add(oidAndValue);

                    allTerms.Add(oIDsWithValues);
                }

            }
            return allTerms;
        }

        /// <summary>
        /// Returns an argument dictionary for createProfileFromTemplate:...withArguments:
        /// based upon this payload and the parent's contents.
        /// </summary>
        /// <returns>
        /// A dictionary of the arguments to utilized when configuring the supplied template.
        /// </returns>
        public override IDictionary<object,object> ToDictionary()
        {
            // The base entries are the starting point. Entries this class sets itself are removed
            // first where needed, because Dictionary.Add throws when the key is already present.
            IDictionary<object, object> additionalArguments = base.ToDictionary();

            // Augment with this payload's contents

            if (additionalArguments.ContainsKey(kPayloadDisplayName))
            {
                additionalArguments.Remove(kPayloadDisplayName);
            }

            // For example, Name "Corp" gives the display name "SCEP (Corp)".
            additionalArguments.Add(kPayloadDisplayName, "SCEP (" + this.Name + ")");

            if (additionalArguments.ContainsKey(kPayloadDescription))
            {
                additionalArguments.Remove(kPayloadDescription);
            }
            additionalArguments.Add(kPayloadDescription, "Configures SCEP");

            // Specialized stuff
            additionalArguments.Add(kPayloadType, kSCEPPayloadType);

            // The SCEP fields are nested under PayloadContent, the same layout
            // InitializeWithDictionary reads and then removes.
            IDictionary<object,object> lScepContent = new Dictionary<object,object>();
            if (lScepContent != null)
            {
                lScepContent.Add(kMCSCEPUrlKey, this.URL);
                lScepContent.Add(kMCSCEPNameKey, this.Name);
                lScepContent.Add(kMCSCEPChallengeKey, this.Challenge);
                lScepContent.Add(kMCSCEPKeySizeKey, this.KeySize);
                lScepContent.Add(kMCSCEPRetriesKey, this.Retries);
                lScepContent.Add(kMCSCEPRetryDelayKey, this.RetryDelay);

                // The hex text goes back to bytes for the plist. For example, "0AFF" becomes
                // {0x0A, 0xFF}. An empty or null fingerprint leaves the key out entirely.
                if ((this.Fingerprint != null) && (this.Fingerprint.Length > 0))
                {
                    byte[] lCertHashBytes = ToByteArray(this.Fingerprint);

                    lScepContent.Add(kMCSCEPCAFingerprint, lCertHashBytes);
                }

                // Rebuilds the bitmask from the two flags. With both set, the value is 1 | 4 = 5.
                // With neither set, 0 is still written.
                int lKeyUsage = 0;
                if (this.UseAsDigitalSignature)
                {
                    lKeyUsage |= (int)PHBSCEPKeyUsageType.kSecKeyUsageDigitalSignature;
                }
                if (this.UseAsKeyEncipherment)
                {
                    lKeyUsage |= (int)PHBSCEPKeyUsageType.kSecKeyUsageKeyEncipherment;
                }
                lScepContent.Add(kMCSCEPKeyUsageKey, lKeyUsage);

                // The key type is always written as "RSA" and is never read back into a property.
                lScepContent.Add(kMCSCEPKeyTypeKey, "RSA");

                if (this.Subject != null)
                {
                    // An empty subject yields an empty list, which is still added under "Subject".
                    IList<object> lSubject = SubjectToDictionary(this.Subject);
                    lScepContent.Add(kMCSCEPSubjectKey, lSubject);
                }
                
                // Both the alt-name dictionary and the NT principal name are left out unless a
                // type is chosen and SubjectAltName is non-empty.
                if (this.SubjectAltNameType != SCEPSubjectAltNameType.None) // Don't add if there is no alternate
                {
                    string lSubjectAltNameKey = "";

                    switch (this.SubjectAltNameType)
                    {
                        case SCEPSubjectAltNameType.RFC822Name:
                            lSubjectAltNameKey = "rfc822Name";
                            break;
                        case SCEPSubjectAltNameType.DNSName:
                            lSubjectAltNameKey = "dNSName";
                            break;
                        case SCEPSubjectAltNameType.URI:
                            lSubjectAltNameKey = "uniformResourceIdentifier";
                            break;
                    }
                    IDictionary<object, object> lSubjectAltNameDictionary = new Dictionary<object, object>();
                    if ((this.SubjectAltName != null) && (this.SubjectAltName.Length > 0))
                    {
                        lSubjectAltNameDictionary.Add(lSubjectAltNameKey, this.SubjectAltName);
                        
                        // optional if alt (other) name exists
                        if ((this.NTPrincipalName != null) && (this.NTPrincipalName.Length > 0))
                        {
                            lSubjectAltNameDictionary.Add(kMCSCEPNTPrincipalName, this.NTPrincipalName);
                        }

                        lScepContent.Add(kMCSCEPSubjectAltName, lSubjectAltNameDictionary);
                    }
                } // end of alt name
                additionalArguments.Add(kPayloadContent, lScepContent);

            } // end of content

            return (additionalArguments);
        }

        /// <summary>
        /// The shape shared by the required-value validators: a non-empty value clears the name
        /// from InvalidPropertyNames, and an empty or null one adds it. The Contains check keeps
        /// the name from being listed twice.
        /// </summary>
        private bool validateURL(ref string value)
        {
            bool valid = false;

            if (value != null && value.Length > 0)
            {
                InvalidPropertyNames.Remove("URL");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("URL"))
                {
                    InvalidPropertyNames.Add("URL");
                }
            }

            return (valid);
        }

        /// <summary>
        /// Same rule as validateURL, tracked under "Name". The Name setter ignores the result and
        /// stores the value anyway.
        /// </summary>
        private bool validateName(ref string value)
        {
            bool valid = false;

            if (value != null && value.Length > 0)
            {
                InvalidPropertyNames.Remove("Name");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("Name"))
                {
                    InvalidPropertyNames.Add("Name");
                }
            }

            return (valid);
        }

        /// <summary>
        /// An empty fingerprint is valid. Lengths from 1 to 31 are invalid, and so is any
        /// two-character chunk that is not hex. An odd length also fails, because the last
        /// Substring asks for two characters where only one remains and throws. For example, "0AFF"
        /// fails the length check, while 32 hex digits pass.
        /// </summary>
        private bool validateFingerprint(ref string value)
        {
            bool valid = true;

            int lValueLength = value.Length;
            if (lValueLength < (32) && lValueLength > 0)
            {
                valid = false;
            }
            for (int i = 0; i < lValueLength; i += 2)
            {
                try
                {
                     System.Convert.ToByte(value.Substring(i, 2), 16);
                }
                catch (Exception)
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                InvalidPropertyNames.Remove("Fingerprint");
            }
            else
            {
                if (!InvalidPropertyNames.Contains("Fingerprint"))
                {
                    InvalidPropertyNames.Add("Fingerprint");
                }
            }

            return (valid);
        }

        /// <summary>
        /// An empty subject is valid; only a non-empty subject that does not parse is invalid.
        /// </summary>
        private bool validateSubject(ref string value)
        {
            // For example, "???" is non-empty but matches no term, so it is flagged. Blank text
            // clears the flag.
            if ((value != null) && (value.Length > 0))
            {
                IList<object> lNSArray = this.SubjectToDictionary(value);
                if (lNSArray.Count > 0)
                {
                    InvalidPropertyNames.Remove("Subject");
                    return (true);
                }
                else
                {
                    if (!InvalidPropertyNames.Contains("Subject"))
                    {
                        InvalidPropertyNames.Add("Subject");
                    }
                    return (false);
                }
            }
            InvalidPropertyNames.Remove("Subject");
            return (true);
        }

        /// <summary>
        /// A count of 1 or more is valid. For example, 0 or -2 adds "Retries" to
        /// InvalidPropertyNames.
        /// </summary>
        private bool validateRetries(ref Int32 value)
        {
            bool valid = false;

            if (value >= 1)
            {
                InvalidPropertyNames.Remove("Retries");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("Retries"))
                {
                    InvalidPropertyNames.Add("Retries");
                }
            }

            return (valid);
        }

        /// <summary>
        /// Any delay of 0 or more seconds is valid. Only negative values add "RetryDelay".
        /// </summary>
        private bool validateRetryDelay(ref Int32 value)
        {
            bool valid = false;

            if (value >= 0)
            {
                InvalidPropertyNames.Remove("RetryDelay");
                valid = true;
            }
            else
            {
                if (!InvalidPropertyNames.Contains("RetryDelay"))
                {
                    InvalidPropertyNames.Add("RetryDelay");
                }
            }

            return (valid);
        }

        #endregion
        #region Static Utility Functions


        /// <summary>
        /// Each pair of hex characters becomes one byte, so "0AFF" gives {0x0A, 0xFF}. A non-hex
        /// pair or an odd length makes the method return null instead of a partial array.
        /// </summary>
        private static byte[] ToByteArray(string HexString)
        {
            int NumberChars = HexString.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                try
                {
                     bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
                }
                catch (Exception)
                {
                    bytes = null;
                    break;
                }
            }
            return bytes;
        }
        #endregion
        /// <summary>
        /// BitConverter gives "0A-FF", which becomes "0AFF" once the dashes are removed. Letters
        /// come out uppercase.
        /// </summary>
        private static string ToHexString(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
        /// <summary>
        /// Both payloads are serialized to plist XML through ToDictionary, and the two strings are
        /// compared. A null argument or an object that is not an SCEPPayload gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            IDictionary<object, object> payload1 = this.ToDictionary();
            var xml1 = CFConverter.XMLStringFromManagedPropertyList(payload1);

            SCEPPayload scepPayload = obj as SCEPPayload;
            if (scepPayload != null)
            {
                IDictionary<object, object> payload2 = scepPayload.ToDictionary();
                var xml2 = CFConverter.XMLStringFromManagedPropertyList(payload2);
                return xml1.Equals(xml2);

            }
            return false;
        }
    }
}
