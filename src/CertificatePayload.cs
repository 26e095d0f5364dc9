/*
 * Models a certificate or identity entry in a configuration profile and converts it between a
 * property-list dictionary and an X509Certificate2. A payload is built in one of three ways: from
 * a stored dictionary, from a live certificate, or from the embedded template through Initialize.
 * A payload built from a certificate first resets itself to the template and then fills in the
 * type, display name and exported bytes. ToDictionary writes the same fields back out, and Clone
 * and Equals both work from that output. The Certificate property turns the stored bytes back into
 * a certificate only when it is first read, and asks the user for a password when it has to.
 */
using System;
using System.Collections.Generic;
using Com.Apple.CoreFoundation;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace Com.Apple.DTConfigKit
{
    public class CertificatePayload : Payload
    {
        /// <summary>
        /// These three strings are the only payload types listed by SupportedPayloadTypes, and
        /// IsIdentity compares mCertificatePayloadType against them.
        /// </summary>
        public static string kSecurityCertificatePKCS1PayloadType = "com.apple.security.pkcs1";
        public static string kSecurityCertificatePKCS12PayloadType = "com.apple.security.pkcs12";
        public static string kSecurityCertificateRootPayloadType = "com.apple.security.root";

        public static string kSecurityPassphraseKey = "Password";

        /// <summary>
        /// This is the name of the embedded resource that Initialize loads through
        /// GetResourcePlistNamed as the starting dictionary.
        /// </summary>
        public static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBCertificateContentTemplate.plist";

        public static CertificatePayload CreateWithDictionary(IDictionary<object, object> d)
        {
            CertificatePayload payload = new CertificatePayload();
            payload.InitializeWithDictionary(d);
            return payload;
        }

        static List<string> supportedPayloadTypes;
        /// <summary>
        /// The list is built on the first read, and every later read returns that same list
        /// instance.
        /// </summary>
        public static IList<string> SupportedPayloadTypes
        {
            get
            {
                if (supportedPayloadTypes == null)
                {
                    supportedPayloadTypes = new List<string>();
                    supportedPayloadTypes.Add(kSecurityCertificatePKCS1PayloadType);
                    supportedPayloadTypes.Add(kSecurityCertificatePKCS12PayloadType);
                    supportedPayloadTypes.Add(kSecurityCertificateRootPayloadType);
                }
                return supportedPayloadTypes;
            }
        }

        public static CertificatePayload CreateWithCertificate(X509Certificate2 cert)
        {
            CertificatePayload payload = new CertificatePayload();
            payload.InitializeWithCertificate(cert);
            return payload;
        }

        /// <summary>
        /// Cloning goes through a full round trip: serialize to a dictionary, then rebuild from it.
        /// Only the fields that ToDictionary writes carry over, and the cached mCertificate is not
        /// one of them.
        /// </summary>
        public override object Clone()
        {
            return CertificatePayload.CreateWithDictionary(this.ToDictionary());
        }

        public CertificatePayload()
        {
        }

        /// <summary>
        /// This changes the dictionary it is given: the UUID and content keys are removed from d
        /// after they are read. If the passphrase key is missing, any passphrase already held is
        /// kept.
        /// </summary>
        public void InitializeWithDictionary(IDictionary<object, object> d)
        {
            base.InitializeWithDictionary(d);

            if (d.ContainsKey(kPayloadUUID))
            {
                // The stored value is parsed as text by the Guid constructor, so a value that is
                // not a valid GUID string throws here.
                this.UUID = new Guid(d[kPayloadUUID].ToString());
            }
            d.Remove(kPayloadUUID);

            this.mCertificatePayloadType = "";
            if (d.ContainsKey(kPayloadType))
            {
                this.mCertificatePayloadType = StringForKey(d, kPayloadType, "");
            }

            this.mCertificateFileName = "";
            if (d.ContainsKey("PayloadCertificateFileName"))
            {
                this.mCertificateFileName = StringForKey(d, "PayloadCertificateFileName", "");
            }

            if (d.ContainsKey(kPayloadContent))
            {
                // The content value must already be a byte array, because the cast throws for any
                // other type. When the key is missing, the data becomes an empty array.
                this.mCertificateData = (byte[])d[kPayloadContent];
            }
            else
            {
                this.mCertificateData = new byte[0];
            }
            d.Remove(kPayloadContent);

            if (d.ContainsKey(kSecurityPassphraseKey))
            {
                this._identityPassphrase = StringForKey(d, kSecurityPassphraseKey, "");
            }
        }

        /// <summary>
        /// The type is chosen in this order: a certificate with a private key becomes PKCS12, a
        /// self-signed certificate becomes root, and anything else becomes PKCS1. The chosen type
        /// then decides how the certificate is exported.
        /// </summary>
        public void InitializeWithCertificate(X509Certificate2 cert)
        {
            // Resets every field from the template first, so no value left over from earlier use
            // survives.
            this.Initialize();

            if (cert.HasPrivateKey)
            {
                this.mCertificatePayloadType = kSecurityCertificatePKCS12PayloadType;
            }
            else
            {
                bool isSelfSigned = false;
                try
                {
                    // Check the Issuer == Subject;
                    X509Chain chain = new X509Chain();
                    chain.Build(cert);
                    X500DistinguishedName issuer = cert.IssuerName;
                    X500DistinguishedName subject = cert.SubjectName;

                    // A certificate counts as self-signed only when the built chain has exactly
                    // one element and the issuer name text equals the subject name text. For
                    // example, a chain of leaf plus root gives a count of 2, which leads to PKCS1.
                    isSelfSigned = ((chain.ChainElements.Count == 1) && issuer.Name.Equals(subject.Name));
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    ConfigKitSettings.Log.ErrorException("Unable to determine whether the cert is self-signed due to exception: ", ex);
                    string fmt = StringResources.SelfSignedExceptionFormatString;
                    string msg = String.Format(fmt, ex.Message);
                    // The cryptographic failure is logged, then thrown again as a plain Exception
                    // that carries a localized message.
                    throw new Exception(msg);
                }
                if (isSelfSigned)
                {
                    this.mCertificatePayloadType = kSecurityCertificateRootPayloadType;
                }
                else
                {
                    this.mCertificatePayloadType = kSecurityCertificatePKCS1PayloadType;
                }
            }

            this.DisplayName = cert.GetNameInfo(X509NameType.SimpleName, false);

            // An identity has a private key and is exported as a PFX protected by a password the
            // user is prompted for. A plain certificate is exported as its public certificate
            // bytes only, with no prompt.
            if (this.IsIdentity)
            {
                string pwd = ConfigKitSettings.PasswordPrompt(true, null);
                if (pwd != null)
                {
                    try { 
                        if (this.mCertificatePayloadType == kSecurityCertificatePKCS12PayloadType)
                        {
                            this.mCertificateData = cert.Export(X509ContentType.Pfx, pwd);
                        }
                        else
                        {
                            this.mCertificateData = cert.Export(X509ContentType.Cert);
                        }
                    }
                    catch (Exception ex)
                    {
                        ConfigKitSettings.Log.ErrorException("InitializeWithCertificate: Unable to export certificate due to exception: ", ex);
                        string fmt = StringResources.ExportCertExceptionFormatString;
                        string msg = String.Format(fmt, ex.Message);
                        throw new Exception(msg);
                    }
                }
                else
                {
                    // If the prompt returns null, the payload is reset to the template again
                    // before throwing. This leaves an empty type and empty data rather than a
                    // payload that is half set up.
                    this.Initialize();
                    string msg = StringResources.CertNoPasswordException;
                    throw new Exception(msg);
                }
            }
            else
            {
                try { 
                    this.mCertificateData = cert.Export(X509ContentType.Cert);
                } catch (Exception ex)
                {
                    ConfigKitSettings.Log.ErrorException("InitializeWithCertificate: Unable to export certificate due to exception: ", ex);
                    string fmt = StringResources.ExportCertExceptionFormatString;
                    string msg = String.Format(fmt, ex.Message);
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// Loads the template dictionary and runs it through InitializeWithDictionary, then clears
        /// the type, file name and data. Afterwards IsIdentity is false and the Certificate data is
        /// an empty array.
        /// </summary>
        public void Initialize()
        {
            IDictionary<object, object> d = GetResourcePlistNamed(CertificatePayload.TemplatePlistName);
            this.InitializeWithDictionary(d);
            this.mCertificatePayloadType = "";
            this.mCertificateFileName = "";
            this.mCertificateData = new byte[0];
        }

        /// <summary>
        /// Any description from the base dictionary is replaced with fixed text. The later Add
        /// calls depend on their keys being absent from the dictionary the base class returns.
        /// </summary>
        public override IDictionary<object, object> ToDictionary()
        {
            IDictionary<object, object> d = base.ToDictionary();

            if (d.ContainsKey(kPayloadDescription))
            {
                d.Remove(kPayloadDescription);
            }
            d.Add(kPayloadDescription, "Provides device authentication (certificate or identity).");

            // The passphrase is written only for a PKCS12 payload whose passphrase is non-empty. A
            // null or empty passphrase leaves the key out.
            if ((this.IsIdentity && this.IdentityPassphrase != null) && (this.IdentityPassphrase.Length > 0))
            {
                d.Add(kSecurityPassphraseKey, this.IdentityPassphrase);
            }

            d.Add(kPayloadType, this.mCertificatePayloadType);

            // When no file name is stored, DisplayName is written in its place, so the key is
            // always present in the output.
            if ((this.mCertificateFileName != null) && (this.mCertificateFileName.Length > 0))
            {
                d.Add("PayloadCertificateFileName", this.mCertificateFileName);
            }
            else
            {
                d.Add("PayloadCertificateFileName", this.DisplayName);
            }
            d.Add(kPayloadContent, this.mCertificateData);

            return d;
        }

        /// <summary>
        /// True only when the payload type is exactly the PKCS12 string. An empty or unknown type
        /// reads as false.
        /// </summary>
        public bool IsIdentity
        {
            get
            {
                if (mCertificatePayloadType == kSecurityCertificatePKCS12PayloadType)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        string _identityPassphrase;
        public string IdentityPassphrase
        {
            get
            {
                return _identityPassphrase;
            }
            set
            {
                // Assignment goes through CheckPropertyChanged, which receives the property name
                // along with the field and the new value.
                CheckPropertyChanged("IdentityPassphrase", ref _identityPassphrase, ref value);
            }
        }

        public override string IdentifierSuffix
        {
            get
            {
                return "credential";
            }
        }

        byte[] mCertificateData;

        X509Certificate2 mCertificate;
        /// <summary>
        /// The certificate is built from mCertificateData on the first read and cached after that.
        /// If loading without a password fails, the user is prompted again and again until a
        /// password works or the prompt returns null.
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                if (this.mCertificate == null)
                {
                    try
                    {
                        this.mCertificate = new X509Certificate2(this.mCertificateData);
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        while (true)
                        {
                            // Each wrong password shows a warning box and then prompts again, so
                            // this loop ends only on a successful load or a cancelled prompt.
                            string s = ConfigKitSettings.PasswordPrompt(false, StringResources.PasswordDialogTitle);
                            if (s != null)
                            {
                                try
                                {
                                    this.mCertificate = new X509Certificate2(this.mCertificateData, s);
                                    break;
                                }
                                catch (System.Security.Cryptography.CryptographicException)
                                {
                                    String message = StringResources.InvalidPasswordMessage;
                                    String caption = StringResources.InvalidPasswordCaption;
                                    MessageBoxButton button = MessageBoxButton.OK;
                                    MessageBoxImage icon = MessageBoxImage.Exclamation;
                                    System.Windows.MessageBox.Show(message, caption, button, icon);
                                }
                            }
                            else
                            {
                                // After a cancelled prompt mCertificate stays null, so this read
                                // returns null and the next read tries again.
                                break;
                            }
                        }
                    }
                }

                return this.mCertificate;
            }
        }
        string mCertificatePayloadType;
        string mCertificateFileName;


        /// <summary>
        /// Two payloads are equal when their dictionaries serialize to identical XML. Every field
        /// written by ToDictionary therefore counts, including the passphrase and the raw content
        /// bytes.
        /// </summary>
        public override bool Equals(object obj)
        {
            IDictionary<object, object> ourDictionary = this.ToDictionary();
            String s0 = CFConverter.XMLStringFromManagedPropertyList(ourDictionary);

            CertificatePayload them = obj as CertificatePayload;
            if (them != null)
            {
                IDictionary<object, object>  itsDictionary = them.ToDictionary();
                String s1 = CFConverter.XMLStringFromManagedPropertyList(itsDictionary);

                return s0.Equals(s1);
            }
            else
            {
                // Any object that is not a CertificatePayload, including null, compares as
                // unequal.
                return false;
            }

        }
    }
}
