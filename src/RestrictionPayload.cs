using System;
using System.Collections.Generic;
using Com.Apple.CoreFoundation;

namespace Com.Apple.DTConfigKit
{
    #region RestrictionPayload
    /// <summary>
    /// Provides restriction configurations.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The restriction payload provides device restrictions.  A device that has been restricted will be prevented from performing certain actions.  You might choose to restrict a device so that a user cannot modify settings, install third-party applications, or sign up for a rental using an AirPlay account, for example.  Restrictions are controlled through a variety of means, including below.
    /// </para>
    /// <para>
    /// <b>Camera Restrictions</b>
    /// </para>
    /// <para>
    /// The setting, <c>AllowCamera</c>, controls if the camera is allowed.  If the camera is not allowed, the camera cannot be accessed or used and FaceTime will not be usable, as it relies on the camera to work.  Additionally, taking screen captures can be controlled with the screen shot restriction, <c>AllowScreenShot</c>.
    /// </para>
    /// <para>
    /// <b>Safari Restrictions</b>
    /// </para>
    /// <para>
    /// You can restrict Safari browser settings and features including disabling auto fill and Java script and requiring fraud warnings.  You can also control what type of cookies users can accept (block all, block third-party and advertising ads, or accept all).  Note that these requirements will override requirements set by the user.
    /// </para>
    /// <para>
    /// <b>Application Restrictions</b>
    /// </para>
    /// <para>
    /// You can control access to a variety of applications and features with restrictions, including iTunes Store (<c>AllowiTunes</c>), and the app install-rules (<c>AllowInstallingApps</c>).
    /// </para>
    /// <para>
    /// You may restrict access to media and applications based on content rating.  You choose the ratings area from System Preferences and each AirPlay installation has its own particular ratings scheme, which is stored in the user's country of residence.  By setting the ratings in the profile, the user is prevented from modifying their account, but will receive the protection for content rated outside the permitted range.
    /// </para>
    /// <para>
    /// <b>Siri Restrictions</b>
    /// </para>
    /// <para>
    /// You can control if Siri may be used on the device and if Siri may be controlled while the device is locked using <c>AllowSiri</c> and <c>AllowSiriWhileLocked</c> respectively.  You can also control the use of Passbook on a locked device with the key <c>AllowPassbookWhileLocked</c>
    /// </para>
    /// <para>
    /// <b>Federal Restriction Keys</b>
    /// </para>
    /// <para>
    /// The federal restrictions consists of several key/value pairs that restrict the device to:  not use Siri (<c>AllowSiri</c>), disallow any automatic submission of diagnostic information (<c>AllowDiagnosticSubmission</c>), disallow untrusted TLS connections (<c>AllowUntrustedTLSPrompt</c>), force encrypted backups (<c>ForceEncryptedBackup</c>), disallow explicit content (including erotica in bookstores, music with explicit content, and TV shows/movies with explicit language) from iTunes (<c>AllowiBookstoreErotica</c> and <c>AllowExplicitContent</c>), and lastly, it disallows iTunes from prompting for each transaction.
    /// </para>
    /// </remarks>
    public class RestrictionPayload : Payload
    {
        #region local constants
        private static string kApplicationAccessAllowiBookstoreErotica = "allowBookstoreErotica";
        private static string kApplicationAccessAllowExplicitContent = "allowExplicitContent";
        private static string kApplicationAccessAllowUseOfSafari = "allowSafari";
        private static string kApplicationAccessAllowUseOfYouTube = "allowYouTube";
        private static string kApplicationAccessAllowUseOfiTunes = "allowiTunes";
        private static string kApplicationAccessAllowInstallingApps = "allowAppInstallation";
        private static string kApplicationAccessAllowUseOfCamera = "allowCamera";
        private static string kApplicationAcceessAllowScreenShot = "allowScreenShot";
        private static string kApplicationAccessAllowDiagnosticSubmission = "allowDiagnosticSubmission";
        private static string kApplicationAccessAllowUntrustedTLSPrompt = "allowUntrustedTLSPrompt";
        private static string kApplicationAccessForceEncryptedBackup = "forceEncryptedBackup";
        private static string kAllowGlobalBackgroundFetchWhenRoaming = "allowGlobalBackgroundFetchWhenRoaming";
        private static string kApplicationAccessAllowSiri = "allowAssistant";
        private static string kApplicationAccessAllowSiriWhileLocked = "allowAssistantWhileLocked";
        private static string kApplicationAccessAllowPassbookWhileLocked = "allowPassbookWhileLocked";
        private static string kApplicationAccessAllowVoiceDialing = "allowVoiceDialing";
        private static string kApplicationAccessSafariAutofill = "safariAllowAutoFill";
        private static string kApplicationAccessSafariFraudWarning = "safariForceFraudWarning";
        private static string kApplicationAccessSafariJavaScript = "safariAllowJavaScript";
        private static string kApplicationAccessSafariPopupBlock = "safariAllowPopups";
        private static string kApplicationAccessSafariAcceptCookies = "safariAcceptCookies";
        private static string kApplicationAccessParentalControlsRegion = "ratingRegion";
        private static string kApplicationAccessParentalControlsAllowedMovies = "ratingMovies";
        private static string kApplicationAccessParentalControlsAllowedTVShows = "ratingTVShows";
        private static string kApplicationAccessParentalControlsAllowedApps = "ratingApps";
        private static string kApplicationAccessAllowInAppPurchases = "allowInAppPurchases";
        private static string kApplicationAccessForceITunesStorePasswordEntry = "forceITunesStorePasswordEntry";
        private static string kApplicationAccessAllowVideoConferencing = "allowVideoConferencing";
        private static string kApplicationAccessAllowMultiplayerGaming = "allowMultiplayerGaming";
        private static string kApplicationAccessAllowAddingGameCenterFriends = "allowAddingGameCenterFriends";
        private static string kApplicationAccessAllowPhotoStream = "allowPhotoStream";
        private static string kApplicationAccessAllowSharedStream = "allowSharedStream";
        private static string kApplicationAccessAllowCloudBackup = "allowCloudBackup";
        private static string kApplicationAccessAllowCloudDocumentSync = "allowCloudDocumentSync";

        private static string TemplatePlistName = "Com.Apple.DTConfigKit.Resources.PHBRestrictionContentTemplate.plist";
        private static string[] RegionCodes = new string[] { "us", "au", "ca", "de", "fr", "ie", "jp", "nz", "gb" };
        #endregion

        #region private properties
        private bool allowiBookstoreErotica;
        private bool allowExplicitContent;
        private bool allowSafari;
        private bool allowYouTube;
        private bool allowiTunes;
        private bool allowInstallingApps;
        private bool allowCamera;
        private bool allowScreenShot;
        private bool allowDiagnosticSubmission;
        private bool allowUntrustedTLSPrompt;
        private bool forceEncryptedBackup;
        private bool allowGlobalBackgroundFetchWhenRoaming;
        private bool allowSiri;
        private bool allowSiriWhileLocked;
        private bool allowPassbookWhileLocked;
        private bool allowVoiceDialing;
        private bool safariEnableAutofill;
        private bool safariEnableFraudWarning;
        private bool safariEnableJavaScript;
        private bool safariEnablePlugins;      
        private bool safariEnablePopupBlock;
        private SafariAcceptCookiesType safariAcceptCookies;
        private ParentalControlsRegionType parentalControlsRegion;
        private int allowedMovieRatings;
        private int allowedTVShowRatings;
        private int allowedAppRatings;
        private bool allowInAppPurchases;
        private bool forceITunesStorePasswordEntry;
        private bool allowVideoConferencing;
        private bool allowMultiplayerGaming;
        private bool allowAddingGameCenterFriends;
        private bool allowPhotoStream;
        private bool allowSharedStream;
        private bool allowCloudBackup;
        private bool allowCloudDocumentSync;


        #endregion

        #region construction

        /// <summary>
        /// Initializes content from the restriction template.
        /// </summary>
        public RestrictionPayload() :
            base()
        {
            // The embedded template supplies the starting values. Any key it lacks falls back to
            // the defaults passed to each reader in InitializeWithDictionary.
            IDictionary<object, object> template = GetResourcePlistNamed(TemplatePlistName);
            InitializeWithDictionary(template);
        }

        /// <summary>
        /// Initializes a payload using a previously defined dictionary.
        /// </summary>
        /// <remarks>
        /// This method is used internally.
        /// </remarks>
        /// <param name="d">The dictionary defining the payload.</param>
        public RestrictionPayload(IDictionary<object, object> d) :
            base(d)
        {
            InitializeWithDictionary(d);
        }

        /// <summary>
        /// Initializes the payload using a dictionary defining the payload.
        /// </summary>
        /// <remarks>
        /// This method is used internally.
        /// </remarks>
        /// <param name="d">The dictionary defining the payload.</param>
        protected void InitializeWithDictionary(IDictionary<object, object> d)
        {
            // Base fields are read first. Everything below only reads restriction keys from the
            // same dictionary.
            base.InitializeWithDictionary(d);

            //parse the application restrictions

            AllowCamera = BooleanForKey(d, kApplicationAccessAllowUseOfCamera, true);
            this.allowiBookstoreErotica = BooleanForKey(d, kApplicationAccessAllowiBookstoreErotica, true);
            // Unless a default says otherwise, a missing key means the feature is allowed (true).
            // ForceEncryptedBackup, SafariEnableFraudWarning and ForceITunesStorePasswordEntry
            // default to false.
            this.AllowExplicitContent = BooleanForKey(d, kApplicationAccessAllowExplicitContent, true);
            this.AllowSafari = BooleanForKey(d, kApplicationAccessAllowUseOfSafari, true);
            this.AllowYouTube = BooleanForKey(d, kApplicationAccessAllowUseOfYouTube, true);
            this.AllowiTunes = BooleanForKey(d, kApplicationAccessAllowUseOfiTunes, true);
            this.AllowInstallingApps = BooleanForKey(d, kApplicationAccessAllowInstallingApps, true);
            this.AllowScreenShot = BooleanForKey(d, kApplicationAcceessAllowScreenShot, true);
            this.AllowDiagnosticSubmission = BooleanForKey(d, kApplicationAccessAllowDiagnosticSubmission, true);
            this.AllowUntrustedTLSPrompt = BooleanForKey(d, kApplicationAccessAllowUntrustedTLSPrompt, true);
            this.ForceEncryptedBackup = BooleanForKey(d, kApplicationAccessForceEncryptedBackup, false);
            this.AllowGlobalBackgroundFetchWhenRoaming = BooleanForKey(d, kAllowGlobalBackgroundFetchWhenRoaming, true);
            this.AllowMultiplayerGaming = BooleanForKey(d, kApplicationAccessAllowMultiplayerGaming, true);
            this.AllowAddingGameCenterFriends = BooleanForKey(d, kApplicationAccessAllowAddingGameCenterFriends, true);
            this.AllowCloudBackup = BooleanForKey(d, kApplicationAccessAllowCloudBackup, true);
            this.AllowCloudDocumentSync = BooleanForKey(d, kApplicationAccessAllowCloudDocumentSync, true);
            this.AllowPhotoStream = BooleanForKey(d, kApplicationAccessAllowPhotoStream, true);
            this.AllowSharedStream = BooleanForKey(d, kApplicationAccessAllowSharedStream, true);
            this.AllowVideoConferencing = BooleanForKey(d, kApplicationAccessAllowVideoConferencing, true);

            // Docs say this restriction applies to allowVideoConferencing as well...
            if (!AllowCamera)
            {
                this.AllowVideoConferencing = false;
            }

            
            this.AllowSiri = BooleanForKey(d, kApplicationAccessAllowSiri, true);
            this.AllowSiriWhileLocked = BooleanForKey(d, kApplicationAccessAllowSiriWhileLocked, true);
            this.AllowVoiceDialing = BooleanForKey(d, kApplicationAccessAllowVoiceDialing, true);
            this.AllowPassbookWhileLocked = BooleanForKey(d, kApplicationAccessAllowPassbookWhileLocked, true);

            this.SafariEnableAutofill = BooleanForKey(d, kApplicationAccessSafariAutofill, true);
            this.SafariEnableFraudWarning = BooleanForKey(d, kApplicationAccessSafariFraudWarning, false);
            this.SafariEnableJavaScript = BooleanForKey(d, kApplicationAccessSafariJavaScript, true);
            this.SafariEnablePopupBlock = !BooleanForKey(d, kApplicationAccessSafariPopupBlock, true);
            // Cookies are stored as a plain integer and cast to the enum. A missing key gives 2,
            // and the cast does not check the value.
            this.SafariAcceptCookies = (SafariAcceptCookiesType)IntForKey(d, kApplicationAccessSafariAcceptCookies, (int)SafariAcceptCookiesType.SafariAcceptsCookies_Always);

            // The region must be set before the three ratings below. The region setter resets all
            // three ratings to 1000, which would erase values read earlier.
            this.ParentalControlsRegion = RegionTypeFromRegionCode(StringForKey(d, kApplicationAccessParentalControlsRegion, "us"));
            // 1000 is the default for every rating when its key is absent, and also the value the
            // region setter resets to.
            this.AllowedMovieRatings = IntForKey(d, kApplicationAccessParentalControlsAllowedMovies, 1000);
            this.AllowedTVShowRatings = IntForKey(d, kApplicationAccessParentalControlsAllowedTVShows, 1000);
            this.AllowedAppRatings = IntForKey(d, kApplicationAccessParentalControlsAllowedApps, 1000);
            this.AllowInAppPurchases = BooleanForKey(d, kApplicationAccessAllowInAppPurchases, true);
            this.ForceITunesStorePasswordEntry = BooleanForKey(d, kApplicationAccessForceITunesStorePasswordEntry, false);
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
            // The base dictionary comes first. Every Add below assumes that key is not already
            // present, since a duplicate key makes Add throw.
            IDictionary<object, object> d = base.ToDictionary();

            // The display name is removed before it is re-added, so this payload always carries
            // "Restrictions" whatever the base wrote.
            if (d.ContainsKey(kPayloadDisplayName))
            {
                d.Remove(kPayloadDisplayName);
            }

            d.Add(kPayloadDisplayName, @"Restrictions");
            // The payload type is added without a removal check, so the base dictionary must not
            // already hold kPayloadType.
            d.Add(kPayloadType, @"com.apple.applicationaccess");

            // add the application access items
            d.Add(kApplicationAccessAllowUseOfCamera, AllowCamera);
            d.Add(kApplicationAccessAllowiBookstoreErotica, AllowiBookstoreErotica);
            d.Add(kApplicationAccessAllowExplicitContent, AllowExplicitContent);
            d.Add(kApplicationAccessAllowUseOfSafari, AllowSafari);
            d.Add(kApplicationAccessAllowUseOfYouTube, AllowYouTube);
            d.Add(kApplicationAccessAllowUseOfiTunes, AllowiTunes);
            d.Add(kApplicationAccessAllowInstallingApps, AllowInstallingApps);
            d.Add(kApplicationAcceessAllowScreenShot, AllowScreenShot);
            d.Add(kApplicationAccessAllowDiagnosticSubmission, AllowDiagnosticSubmission);
            d.Add(kApplicationAccessAllowUntrustedTLSPrompt, AllowUntrustedTLSPrompt);
            d.Add(kApplicationAccessForceEncryptedBackup, ForceEncryptedBackup);
            d.Add(kAllowGlobalBackgroundFetchWhenRoaming, AllowGlobalBackgroundFetchWhenRoaming);
            d.Add(kApplicationAccessAllowMultiplayerGaming, AllowMultiplayerGaming);
            d.Add(kApplicationAccessAllowAddingGameCenterFriends, AllowAddingGameCenterFriends);
            d.Add(kApplicationAccessAllowVideoConferencing, AllowVideoConferencing);
            d.Add(kApplicationAccessAllowPhotoStream, AllowPhotoStream);
            d.Add(kApplicationAccessAllowSharedStream, AllowSharedStream);
            d.Add(kApplicationAccessAllowCloudBackup, AllowCloudBackup);
            d.Add(kApplicationAccessAllowCloudDocumentSync, AllowCloudDocumentSync);
            d.Add(kApplicationAccessAllowSiri, AllowSiri);
            d.Add(kApplicationAccessAllowSiriWhileLocked, AllowSiriWhileLocked);
            d.Add(kApplicationAccessAllowVoiceDialing, AllowVoiceDialing);
            d.Add(kApplicationAccessAllowPassbookWhileLocked, allowPassbookWhileLocked);

            // Safari settings are written only while Safari is allowed. When reading back a
            // dictionary without them, they take their defaults (autofill true, fraud warning
            // false, JavaScript true, pop-ups allowed, cookies 2). Equals therefore ignores Safari
            // settings whenever Safari is off.
            if (AllowSafari)
            {
                 d.Add(kApplicationAccessSafariAutofill, SafariEnableAutofill);
                 d.Add(kApplicationAccessSafariFraudWarning, SafariEnableFraudWarning);
                 d.Add(kApplicationAccessSafariJavaScript, SafariEnableJavaScript);
                 d.Add(kApplicationAccessSafariPopupBlock, !SafariEnablePopupBlock);
                 d.Add(kApplicationAccessSafariAcceptCookies, (int)SafariAcceptCookies);
           }            
           
           // The region is written as its short code, for example "jp", and read back through
           // RegionTypeFromRegionCode.
           d.Add(kApplicationAccessParentalControlsRegion, RegionCodeFromRegionType(ParentalControlsRegion));
            d.Add(kApplicationAccessParentalControlsAllowedMovies, AllowedMovieRatings);
            d.Add(kApplicationAccessParentalControlsAllowedTVShows, AllowedTVShowRatings);
            d.Add(kApplicationAccessParentalControlsAllowedApps, AllowedAppRatings);
            d.Add(kApplicationAccessAllowInAppPurchases, AllowInAppPurchases);
            d.Add(kApplicationAccessForceITunesStorePasswordEntry, ForceITunesStorePasswordEntry);


            return d;
        }

        /// <summary>
        /// Gets the suffix to append to the dictionary UUID.
        /// </summary>
        /// <value>The suffix.</value>
        public override string IdentifierSuffix
        {
            get
            {
                // The suffix "restrictions" is appended to the payload UUID to form the
                // identifier.
                return @"restrictions";
            }
        }

        #endregion

        #region content properties

        /// <summary>
        /// <c>AllowSharedStream</c> property.
        /// </summary>
        public bool AllowSharedStream
        {
            get
            {
                return this.allowSharedStream;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowSharedStream", ref allowSharedStream, ref value);
            }
        }

        /// <summary>
        /// <c>AllowPassbookWhileLocked</c> property.
        /// </summary>
        public bool AllowPassbookWhileLocked
        {
            get
            {
                return this.allowPassbookWhileLocked;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowPassbookWhileLocked", ref allowPassbookWhileLocked, ref value);
            }
        }

        /// <summary>
        /// <c>AllowSiriWhileLocked</c> property.
        /// </summary>
        public bool AllowSiriWhileLocked
        {
            get
            {
                return this.allowSiriWhileLocked;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowSiriWhileLocked", ref allowSiriWhileLocked, ref value);
            }
        }

        /// <summary>
        /// <c>AllowSiri</c> property.
        /// </summary>
        public bool AllowSiri
        {
            get
            {
                return this.allowSiri;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowSiri", ref allowSiri, ref value);
            }
        }

        /// <summary>
        /// <c>AllowDiagnosticSubmission</c> property.
        /// </summary>
        public bool AllowDiagnosticSubmission
        {
            get
            {
                return this.allowDiagnosticSubmission;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowDiagnosticSubmission", ref allowDiagnosticSubmission, ref value);
            }
        }

        /// <summary>
        /// <c>AllowUntrustedTLSPrompt</c> property.
        /// </summary>
        public bool AllowUntrustedTLSPrompt
        {
            get
            {
                return this.allowUntrustedTLSPrompt;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowUntrustedTLSPrompt", ref allowUntrustedTLSPrompt, ref value);
            }
        }

        /// <summary>
        /// <c>ForceITunesStorePasswordEntry</c> property.
        /// </summary>
        public bool ForceITunesStorePasswordEntry
        {
            get
            {
                return this.forceITunesStorePasswordEntry;
            }
            set
            {
                CheckPropertyChanged<bool>("ForceITunesStorePasswordEntry", ref forceITunesStorePasswordEntry, ref value);
            }
        }

        /// <summary>
        /// <c>AllowCloudDocumentSync</c> property.
        /// </summary>
        public bool AllowCloudDocumentSync
        {
            get
            {
                return this.allowCloudDocumentSync;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowCloudDocumentSync", ref allowCloudDocumentSync, ref value);
            }
        }

        /// <summary>
        /// <c>AllowCloudBackup</c> propert.
        /// </summary>
        public bool AllowCloudBackup
        {
            get
            {
                return this.allowCloudBackup;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowCloudBackup", ref allowCloudBackup, ref value);
            }
        }

        /// <summary>
        /// <c>AllowPhotoStream</c> property.
        /// </summary>
        public bool AllowPhotoStream
        {
            get
            {
                return this.allowPhotoStream;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowPhotoStream", ref allowPhotoStream, ref value);
            }
        }

        /// <summary>
        /// <c>AllowAddingGameCenterFriends</c> property.
        /// </summary>
        public bool AllowAddingGameCenterFriends
        {
            get
            {
                return this.allowAddingGameCenterFriends;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowAddingGameCenterFriends", ref allowAddingGameCenterFriends, ref value);
            }
        }

        /// <summary>
        /// <c>AllowMultiplayerGaming</c> property.
        /// </summary>
        public bool AllowMultiplayerGaming
        {
            get
            {
                return this.allowMultiplayerGaming;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowMultiplayerGaming", ref allowMultiplayerGaming, ref value);
            }
        }

        /// <summary>
        /// <c>AllowVideoConferencing</c> property.
        /// </summary>
        public bool AllowVideoConferencing
        {
            get
            {
                return this.allowVideoConferencing;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowVideoConferencing", ref allowVideoConferencing, ref value);
            }
        }

        /// <summary>
        /// <c>ForceEncryptedBackup</c> property.
        /// </summary>
        public bool ForceEncryptedBackup
        {
            get
            {
                return this.forceEncryptedBackup;
            }
            set
            {
                CheckPropertyChanged<bool>("ForceEncryptedBackup", ref forceEncryptedBackup, ref value);
            }
        }

        /// <summary>
        /// <c>allowiBookstoreErotica</c> property.
        /// </summary>
        public bool AllowiBookstoreErotica
        {
            get
            {
                return this.allowiBookstoreErotica;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowiBookstoreErotica", ref allowiBookstoreErotica, ref value);
            }
        }

     
        /// <summary>
        /// <c>allowExplicitContent</c> property.
        /// </summary>
        public bool AllowExplicitContent
        {
            get
            {
                return this.allowExplicitContent;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowExplicitContent", ref allowExplicitContent, ref value);
            }
        }

        /// <summary>
        /// <c>allowSafari</c> property.
        /// </summary>
        public bool AllowSafari
        {
            get
            {
                return this.allowSafari;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowSafari", ref allowSafari, ref value);
            }
        }


        /// <summary>
        /// <c>allowYouTube</c> property.
        /// </summary>
        public bool AllowYouTube
        {
            get
            {
                return this.allowYouTube;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowYouTube", ref allowYouTube, ref value);
            }
        }


        /// <summary>
        /// <c>AllowiTunes</c> property.
        /// </summary>
        public bool AllowiTunes
        {
            get
            {
                return this.allowiTunes;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowiTunes", ref allowiTunes, ref value);
            }
        }


        /// <summary>
        /// <c>AllowInstallingApps</c> property.
        /// </summary>
        public bool AllowInstallingApps
        {
            get
            {
                return this.allowInstallingApps;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowInstallingApps", ref allowInstallingApps, ref value);
            }
        }


        /// <summary>
        /// <c>AllowCamera</c> property.
        /// </summary>
        public bool AllowCamera
        {
            get
            {
                return this.allowCamera;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowCamera", ref allowCamera, ref value);
            }
        }


        /// <summary>
        /// <c>AllowScreenShot</c> property.
        /// </summary>
        public bool AllowScreenShot
        {
            get
            {
                return this.allowScreenShot;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowScreenShot", ref allowScreenShot, ref value);
            }
        }
        /// <summary>
        /// <c>AllowGlobalBackgroundFetchWhenRoaming</c> property.
        /// </summary>
        public bool AllowGlobalBackgroundFetchWhenRoaming
        {
            get
            {
                return this.allowGlobalBackgroundFetchWhenRoaming;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowGlobalBackgroundFetchWhenRoaming", ref allowGlobalBackgroundFetchWhenRoaming, ref value);
            }
        }

        /// <summary>
        /// <c>AllowVoiceDialing</c> property.
        /// </summary>
        public bool AllowVoiceDialing
        {
            get
            {
                return this.allowVoiceDialing;
            }
            set
            {
                CheckPropertyChanged<bool>("AllowVoiceDialing", ref allowVoiceDialing, ref value);
            }
        }

        /// <summary>
        /// <c>SafariEnableAutofill</c> property.
        /// </summary>
        public bool SafariEnableAutofill
        {
            get
            {
                return this.safariEnableAutofill;
            }
            set
            {
                CheckPropertyChanged<bool>("SafariEnableAutofill", ref safariEnableAutofill, ref value);
            }
        }
        /// <summary>
        /// <c>SafariEnableFraudWarning</c> property.
        /// </summary>
        public bool SafariEnableFraudWarning
        {
            get
            {
                return this.safariEnableFraudWarning;
            }
            set
            {
                CheckPropertyChanged<bool>("SafariEnableFraudWarning", ref safariEnableFraudWarning, ref value);
            }
        }

        /// <summary>
        /// <c>SafariEnableJavaScript</c> property.
        /// </summary>
        public bool SafariEnableJavaScript
        {
            get
            {
                return this.safariEnableJavaScript;
            }
            set
            {
                CheckPropertyChanged<bool>("SafariEnableJavaScript", ref safariEnableJavaScript, ref value);
            }
        }


        /// <summary>
        /// <c>SafariEnablePopupBlock</c> property.
        /// </summary>
        public bool SafariEnablePopupBlock
        {
            get
            {
                return this.safariEnablePopupBlock;
            }
            set
            {
                CheckPropertyChanged<bool>("SafariEnablePopupBlock", ref safariEnablePopupBlock, ref value);
            }
        }

        /// <summary>
        /// <c>SafariAcceptCookies</c> property.
        /// </summary>
        public SafariAcceptCookiesType SafariAcceptCookies
        {
            get
            {
                return this.safariAcceptCookies;
            }
            set
            {
                CheckPropertyChanged<SafariAcceptCookiesType>("SafariAcceptCookies", ref safariAcceptCookies, ref value);
            }
        }


        /// <summary>
        /// <c>ParentalControlsRegion</c> property.
        /// </summary>
        public ParentalControlsRegionType ParentalControlsRegion
        {
            get
            {
                return this.parentalControlsRegion;
            }
            set
            {
                // The reset below runs on every assignment, even when the region is unchanged.
                // Callers must set ratings after the region.
                CheckPropertyChanged<ParentalControlsRegionType>("ParentalControlsRegion", ref parentalControlsRegion, ref value);
                this.AllowedMovieRatings = 1000;
                this.AllowedTVShowRatings = 1000;
                this.AllowedAppRatings = 1000;
            }
        }

        /// <summary>
        /// <c>AllowedMovieRatings</c> property.
        /// </summary>
        public int AllowedMovieRatings
        {
            get
            {
                return this.allowedMovieRatings;
            }
            set
            {
                CheckPropertyChanged<int>("AllowedMovieRatings", ref allowedMovieRatings, ref value);
            }
        }

        /// <summary>
        /// <c>AllowedTVShowRatings</c> property.
        /// </summary>
        public int AllowedTVShowRatings
        {
            get
            {
                return this.allowedTVShowRatings;
            }
            set
            {
                CheckPropertyChanged<int>("AllowedTVShowRatings", ref allowedTVShowRatings, ref value);
            }
        }

        /// <summary>
        /// <c>AllowedAppRatings</c> property.
        /// </summary>
        public int AllowedAppRatings
        {
            get
            {
                return this.allowedAppRatings;
            }
            set
            {
                CheckPropertyChanged<int>("AllowedAppRatings", ref allowedAppRatings, ref value);
            }
        }

        /// <summary>
        /// <c>AllowInAppPurchases</c> property.
        /// </summary>
        public bool AllowInAppPurchases
        {
            get
            {
                return this.allowInAppPurchases;
            }

            set
            {
                CheckPropertyChanged<bool>("AllowInAppPurchases", ref allowInAppPurchases, ref value);
            }

        }
        #endregion


        /// <summary>
        /// Gets the textual description of the payload.
        /// </summary>
        /// <returns>Description.</returns>
        public override string ToString()
        {
            // The text covers only some of the settings, so two payloads with equal text can still
            // differ in Equals.
            string rString = base.ToString();

            rString += "\n\tRestriction Payload:";
            rString += "\n\t\tAllow iBookstore Erotica: " + allowiBookstoreErotica.ToString();
            rString += "\n\t\tAllow Explicit Content: " + allowExplicitContent.ToString();
            rString += "\n\t\tAllow Safari: " + allowSafari.ToString();
            rString += "\n\t\tAllow YouTube: " + allowYouTube.ToString();
            rString += "\n\t\tAllow iTunes: " + allowiTunes.ToString();
            rString += "\n\t\tAllow Installing Applications: " + allowInstallingApps.ToString();
            rString += "\n\t\tAllow Camera: " + allowCamera.ToString();

            rString += "\n\t\tAllow screen capture: " + allowScreenShot.ToString();

            rString += "\n\t\tAllow Siri: " + allowSiri.ToString();
            rString += "\n\t\t\tAllow Siri while locked: " + allowSiriWhileLocked.ToString();
            rString += "\n\t\tAllow Passbook while locked: " + allowPassbookWhileLocked.ToString();
            rString += "\n\t\tAllow iCloud backup: " + allowCloudBackup.ToString();
            rString += "\n\t\tAllow iCloud document sync: " + allowCloudDocumentSync.ToString();
            rString += "\n\t\tAllow Photo Stream: " + allowPhotoStream.ToString();
            rString += "\n\t\tAllow Shared Stream: " + allowSharedStream.ToString();
         
            return rString;
        }

        public override bool Equals(object obj)
        {
            // Generate a string representation of this object, then one of the other object and compare
            IDictionary<object, object> thisDict = this.ToDictionary();
            // Equality compares the XML plist text of both ToDictionary results. Two payloads are
            // equal exactly when they serialize the same way, and any state not written to the
            // dictionary is ignored.
            string thisString = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(thisDict);

            RestrictionPayload otherObject = obj as RestrictionPayload;
            if (otherObject != null)
            {
                IDictionary<object, object> otherDict = otherObject.ToDictionary();
                string otherString = Com.Apple.CoreFoundation.CFConverter.XMLStringFromManagedPropertyList(otherDict);

                return thisString.Equals(otherString);
            }

            // A null argument or an object of another type is never equal.
            return false;
        }
        #region helpers

        /// <summary>
        /// Gets the region type from a region code.
        /// </summary>
        /// <param name="code">The region code.</param>
        /// <returns>The ParentalControlsRegionType</returns>
        public static ParentalControlsRegionType RegionTypeFromRegionCode(string code)
        {
            // A code that matches no entry, including null, gives the US region.
            ParentalControlsRegionType type = ParentalControlsRegionType.ParentalControlsRegion_US;
            // The enum value is used as an index into RegionCodes. This relies on the enum members
            // being declared in the same order as the codes, starting at 0.
            for (ParentalControlsRegionType t = ParentalControlsRegionType.ParentalControlsRegion_US; (int)t < RegionCodes.Length; t++)
            {
                if (RegionCodes[(int)t].Equals(code))
                {
                    type = t;
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Gets the region code from a type descriptor.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>One of the set {us, au, ca, de, fr, ie, jp, nz, gb}.</returns>
        public static string RegionCodeFromRegionType(ParentalControlsRegionType type)
        {
            // The type is used directly as an index. A value outside 0 to 8 throws
            // IndexOutOfRangeException.
            return RegionCodes[(int)type];
        }

        #endregion region
    }
    #endregion
}
