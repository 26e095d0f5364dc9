using NLog;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Com.Apple.DTConfigKit
{
    /// <summary>
    /// Provides application-level configuration settings.
    /// </summary>
    public class ConfigKitSettings
    {
        /// <summary>
        /// All settings are static, so they are shared by the whole process. The setters use no
        /// locking.
        /// </summary>
        private static NLog.Logger mLogger;
        /// <summary>
        /// The key pair and certificate stay null until they are assigned.
        /// </summary>
        private static RSACryptoServiceProvider mApplicationKeyPair = null;
        private static X509Certificate2 mApplicationCertificate = null;
        /// <summary>
        /// The delegate receives a flag asking for the password to be verified and a caption to
        /// show. It returns the entered password.
        /// </summary>
        public delegate string PromptForPasswordDelegate(bool verify, string caption);
        private static PromptForPasswordDelegate mPasswordDelegate = null;


        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        public static NLog.Logger Log
        {
            get { return mLogger; }
            set { mLogger = value; }
        }
        /// <summary>
        /// Gets or sets the application key pair.
        /// </summary>
        public static RSACryptoServiceProvider ApplicationKeyPair
        {
            get { return mApplicationKeyPair; }
            set { mApplicationKeyPair = value; }
        }
        /// <summary>
        /// Gets or sets the application certificate.
        /// </summary>
        public static X509Certificate2 ApplicationCertificate
        {
            get { return mApplicationCertificate; }
            set { mApplicationCertificate = value; }
        }

        /// <summary>
        /// Gets or sets the password prompt.
        /// </summary>
        public static PromptForPasswordDelegate PasswordPrompt
        {
            get { return mPasswordDelegate; }
            set { mPasswordDelegate = value; }
        }
    }
}
