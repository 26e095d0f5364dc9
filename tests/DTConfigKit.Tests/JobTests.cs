/*
 * Exercises ConfigurationProfile and its payload classes one job per test, mostly by building or
 * loading a profile, writing it as XML property list text and reading that text back through the
 * Host helpers Read, Reopen and Written, then checking what survives, which keys are written and
 * which are left out. All tests share the Host fixture of the host collection, whose settings,
 * DataHome folder and Answers queue are static; xUnit does not run tests of one collection in
 * parallel. Password prompts take answers from Answers in order, so a test queues one before each
 * step it expects to ask. Signatures are checked against identity.p12.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Com.Apple.CoreFoundation;
using Com.Apple.DTConfigKit;
using Xunit;
using static Host;

// One test for each job of DESIGN.md, in its order.
[Collection("host")]
public class JobTests
{
    [Fact]
    public void Job01_NewProfileFromTemplate()
    {
        var profile = new ConfigurationProfile();
        Assert.Equal("Untitled Profile", profile.DisplayName);
        Assert.Equal("No description provided.", profile.DisplayDescription);
        // Comparing with a second new profile shows the UUID is not a fixed template value: each
        // construction gets its own.
        Assert.NotEqual(new ConfigurationProfile().UUID, profile.UUID);
        var written = Read(profile.PropertyListRepresentation);
        Assert.Equal("Configuration", written[Payload.kPayloadType]);
        // Guid.ToString gives lower-case hex, while the written PayloadUUID is expected in upper
        // case, hence ToUpper before comparing.
        Assert.Equal(profile.UUID.ToString().ToUpper(), written[Payload.kPayloadUUID]);
        Assert.Equal("Untitled Profile", written[Payload.kPayloadDisplayName]);
    }

    [Fact]
    public void Job02_OpenProfile()
    {
        var uri = new Uri(DataPath("Sample.mobileconfig"));
        var profile = new ConfigurationProfile();
        profile.Load(uri);
        Assert.Equal(new Guid("0A1B2C3D-0000-4000-8000-000000000001"), profile.UUID);
        Assert.Equal("Sample 3", profile.DisplayName);
        // Load must record the file's Uri in FileUri and leave the profile clean, since nothing
        // has been edited yet.
        Assert.Equal(uri, profile.FileUri);
        Assert.False(profile.IsDirty);
        // The sample holds 17 payloads, matching the seventeen checks below, one per typed
        // accessor.
        Assert.Equal(17, profile.Payloads.Count);
        Assert.False(profile.RestrictionPayload.AllowCamera);
        Assert.Equal(6, profile.PasswordPayload.MinimumLength);
        Assert.Equal("internet", profile.APNPayload.MainItem.APNName);
        Assert.Equal("CORP", profile.ExchangePayloads.Single().Domain);
        Assert.Equal(EmailAccountType.PHBEmailAccountPOPType, profile.EmailPayloads.Single().AccountType);
        Assert.Equal(VPNType.VPNTypePPTPType, profile.VPNPayloads.Single().VPNType);
        Assert.Equal("https://cal.example.com/holidays.ics", profile.CalSubPayloads.Single().Hostname);
        Assert.Equal("contacts.example.com", profile.CardDAVPayloads.Single().Hostname);
        Assert.Equal("com.example.mdm", profile.MobileDeviceManagementPayloads.Single().Topic);
        Assert.Equal("CA", profile.SCEPPayloads.Single().Name);
        Assert.Single(profile.RawIdentityPayloads);
        Assert.Equal("Example", profile.WirelessPayloads.Single().ServiceSetIdentifier);
        Assert.Equal("caldav.example.com", profile.CalDAVPayloads.Single().Hostname);
        Assert.Equal("ldap.example.com", profile.LDAPPayloads.Single().Hostname);
        Assert.Equal("Example", profile.WebClipPayloads.Single().Label);
        // The certificate payload must carry the same certificate as ca.cer, compared by
        // thumbprint.
        Assert.Equal(Root().Thumbprint, profile.CertificatePayloads.Single().Certificate.Thumbprint);
        Assert.Equal("remove-me", profile.PasswordProtectionPayloads.Single().ProfilePassword);

        // The result is a fresh template profile, not a copy of the loaded one: its name is the
        // template's and its UUID differs.
        var fromTemplate = (ConfigurationProfile)profile.CreateFromTemplate();
        Assert.Equal("Untitled Profile", fromTemplate.DisplayName);
        Assert.NotEqual(profile.UUID, fromTemplate.UUID);
    }

    [Fact]
    public void Job03_WriteProfile()
    {
        var profile = Sample();
        // Editing a property of a payload reached through the profile must mark the profile itself
        // dirty.
        profile.WirelessPayloads.Single().ServiceSetIdentifier = "Changed";
        Assert.True(profile.IsDirty);

        var path = Path.GetTempFileName();
        // SaveTo writes to a chosen temporary path; loading that file must give back the same
        // UUID, the edit and the same payload count.
        profile.SaveTo(path);
        var reopened = new ConfigurationProfile();
        reopened.Load(new Uri(path));
        Assert.Equal(profile.UUID, reopened.UUID);
        Assert.Equal("Changed", reopened.WirelessPayloads.Single().ServiceSetIdentifier);
        Assert.Equal(profile.Payloads.Count, reopened.Payloads.Count);

        // Save takes no path: it writes into the profiles folder under local application data,
        // which Host redirects into DataHome through XDG_DATA_HOME, then updates FileUri and
        // clears IsDirty.
        profile.Save();
        Assert.False(profile.IsDirty);
        // The file name uses the Guid's default lower-case text, while the UUID inside the file is
        // upper case.
        var saved = Path.Combine(DataHome, "Apple Computer", "MobileDevice", "Configuration Profiles", profile.UUID + ".mobileconfig");
        Assert.Equal(new Uri(saved), profile.FileUri);
        Assert.Equal(profile.UUID.ToString().ToUpper(), Read(File.ReadAllText(saved))[Payload.kPayloadUUID]);
    }

    [Fact]
    public void Job04_SignProfile()
    {
        // On first use, before any Save made the profiles folder.
        var folder = Path.Combine(DataHome, "Apple Computer", "MobileDevice", "Configuration Profiles");
        // The recursive delete also removes any profiles earlier tests saved, so the signing call
        // below must create the folder itself.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
        var profile = Profile();
        // The text is taken before signing so the signed content can be compared with the unsigned
        // property list.
        var plist = profile.PropertyListRepresentation;
        // The collection holds the PKCS#12 identity with its private key, which does the signing;
        // the result is saved and FileUri set to it.
        profile.SignWithCertificateCollectionAndSave(new X509Certificate2Collection(Identity()));
        Assert.True(profile.IsSigned);
        var signed = File.ReadAllBytes(profile.FileUri.LocalPath);
        // VerifiedContent checks the single CMS signer against the identity's certificate and
        // returns the embedded bytes, which must decode as UTF-8 to exactly the earlier text.
        Assert.Equal(plist, Encoding.UTF8.GetString(VerifiedContent(signed, Identity())));

        // Once signed, later edits do not reach the disk: Save and SaveTo both write the same
        // signed bytes, unchanged by the new DisplayName.
        profile.DisplayName = "Changed";
        profile.Save();
        Assert.Equal(signed, File.ReadAllBytes(profile.FileUri.LocalPath));
        var copy = Path.GetTempFileName();
        profile.SaveTo(copy);
        Assert.Equal(signed, File.ReadAllBytes(copy));
    }

    [Fact]
    public void Job05_SignAndEncrypt()
    {
        var profile = Profile();
        profile.WirelessPayloads.Add(new WirelessPayload { ServiceSetIdentifier = "Net" });
        var certificates = new X509Certificate2Collection(Identity());
        // The same collection serves as signers and recipients, so the identity's private key can
        // both sign and later decrypt.
        var signed = profile.SignAndEncryptWithCertificateCollection(certificates, certificates);

        // The signed content is itself a property list, the outer profile, which must no longer
        // hold PayloadContent in the clear.
        var outer = CFConverter.ManagedPropertyListFromXMLData(VerifiedContent(signed, Identity()));
        Assert.False(outer.ContainsKey(Payload.kPayloadContent));
        var envelope = new EnvelopedCms();
        // The encrypted payloads sit under kEncryptedPayloadContent as CMS EnvelopedData bytes;
        // Decrypt finds the recipient's private key in the collection.
        envelope.Decode((byte[])outer[Payload.kEncryptedPayloadContent]);
        envelope.Decrypt(certificates);
        // The decrypted bytes must equal the XML of the PayloadContent array that ToDictionary
        // gives for the unencrypted profile, here holding the one Wi-Fi payload.
        Assert.Equal(CFConverter.XMLStringFromManagedPropertyList(profile.ToDictionary()[Payload.kPayloadContent]),
            Encoding.UTF8.GetString(envelope.ContentInfo.Content));
    }

    [Fact]
    public void Job06_SignedRemovalProfile()
    {
        var profile = Profile();
        // The removal data is CMS-signed property list bytes whose identifier matches the
        // profile's while its UUID differs.
        var removal = CFConverter.ManagedPropertyListFromXMLData(VerifiedContent(profile.SignedRemovalProfileData, Identity()));
        Assert.Equal("com.example.test", removal[Payload.kPayloadIdentifier]);
        Assert.NotEqual(profile.UUID.ToString().ToUpper(), removal[Payload.kPayloadUUID]);
    }

    [Fact]
    public void Job07_CloneProfile()
    {
        var profile = Profile();
        // The numbered name and identifier show the clone's renaming: Office 2 becomes Office and
        // com.example.office.2 becomes com.example.office.
        profile.DisplayName = "Office 2";
        profile.Identifier = "com.example.office.2";
        profile.VPNPayloads.Add(new VPNPayload());
        // The VPN payload's UUID is kept so the test can show cloning leaves the original's
        // payload alone and gives the clone's payload a new UUID.
        var vpnUUID = profile.VPNPayloads.Single().UUID;

        var clone = (ConfigurationProfile)profile.Clone();
        Assert.NotEqual(profile.UUID, clone.UUID);
        Assert.Equal("Office", clone.DisplayName);
        Assert.Equal("com.example.office", clone.Identifier);
        Assert.Equal(vpnUUID, profile.VPNPayloads.Single().UUID);
        Assert.NotEqual(vpnUUID, clone.VPNPayloads.Single().UUID);
        Assert.True(clone.IsDirty);

        var payload = new Payload { DisplayName = "Net", DisplayDescription = "Wi-Fi", Identifier = "com.example.net", VersionNumber = 2 };
        // A bare Payload clones its four base fields; the arrays are compared element by element
        // with Equals, so VersionNumber must come back as a boxed int like the literal 2.
        var copy = (Payload)payload.Clone();
        Assert.Equal(new object[] { "Net", "Wi-Fi", "com.example.net", 2 },
            new object[] { copy.DisplayName, copy.DisplayDescription, copy.Identifier, copy.VersionNumber });
    }

    [Fact]
    public void Job08_RemovalRules()
    {
        var profile = Profile();
        // DateTime.Today is local midnight with no fraction of a second; the converter writes it
        // with ToUniversalTime and reads it back with ToLocalTime, and DateTime equality ignores
        // Kind, so the date compares equal after the round trip.
        var date = DateTime.Today.AddDays(30);
        profile.ProfileRemovableType = ProfileRemovableType.ProfileRemovable_WithAuthentication;
        profile.ProfileRemovalPassword = "pw";
        profile.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_OnDate;
        profile.ProfileAutoRemovalDate = date;
        profile.ConsentText = "Agree?";

        // Removal with authentication is written at the top level as PayloadRemovalDisallowed
        // true, while the password goes into its own payload of the password-protection type under
        // RemovalPassword.
        Assert.Equal(true, Read(profile.PropertyListRepresentation)["PayloadRemovalDisallowed"]);
        Assert.Equal("pw", Written(profile, ProfilePasswordProtectionPayload.kProfileRemovalPasswordType)["RemovalPassword"]);
        var reopened = Reopen(profile);
        Assert.Equal(ProfileRemovableType.ProfileRemovable_WithAuthentication, reopened.ProfileRemovableType);
        Assert.Equal("pw", reopened.ProfileRemovalPassword);
        Assert.Equal(ProfileAutoRemovableType.ProfileAutoRemovable_OnDate, reopened.ProfileAutoRemovableType);
        Assert.Equal(date, reopened.ProfileAutoRemovalDate);
        Assert.Equal("Agree?", reopened.ConsentText);

        // With the default key renamed to en the reader does not pick up the consent text, and
        // ConsentText gives an empty string rather than null.
        var english = new ConfigurationProfile(Read(profile.PropertyListRepresentation.Replace("<key>default</key>", "<key>en</key>")));
        Assert.Equal("", english.ConsentText);
    }

    [Fact]
    public void Job09_PasscodePolicy()
    {
        var profile = Profile();
        var passcode = new PasswordPayload { MinimumLength = 6, RequireAlphaNumeric = true, MaximumFailedAttempts = 15, DeviceLockGracePeriod = 5 };
        profile.PasswordPayload = passcode;
        var reopened = Reopen(profile).PasswordPayload;
        Assert.Equal(6, reopened.MinimumLength);
        Assert.True(reopened.RequireAlphaNumeric);
        // The 15 set above comes back as 10, while the other three values survive unchanged.
        Assert.Equal(10, reopened.MaximumFailedAttempts);
        Assert.Equal(5, reopened.DeviceLockGracePeriod);

        // Turning the PIN off and on again resets the grace period to unset, which is not written.
        passcode.ForcePIN = false;
        passcode.ForcePIN = true;
        // passcode was changed after it was assigned to the profile, so this check relies on the
        // profile writing that same object.
        Assert.False(Written(profile, "com.apple.mobiledevice.passwordpolicy").ContainsKey("maxGracePeriod"));
    }

    [Fact]
    public void Job10_Restrictions()
    {
        var profile = Profile();
        var restrictions = new RestrictionPayload { AllowCamera = false, SafariEnableJavaScript = false, SafariEnablePopupBlock = true,
            SafariAcceptCookies = SafariAcceptCookiesType.SafariAcceptsCookies_WhenVisited,
            ParentalControlsRegion = ParentalControlsRegionType.ParentalControlsRegion_JP };
        restrictions.AllowedMovieRatings = 300;
        profile.RestrictionPayload = restrictions;
        // ParentalControlsRegion_JP is written as the lower-case region code jp under
        // ratingRegion.
        Assert.Equal("jp", Written(profile, "com.apple.applicationaccess")["ratingRegion"]);
        // SafariEnablePopupBlock true is written with the opposite sense, as safariAllowPopups
        // false.
        Assert.Equal(false, Written(profile, "com.apple.applicationaccess")["safariAllowPopups"]);

        var reopened = Reopen(profile).RestrictionPayload;
        // AllowVideoConferencing was never set, yet reads false: the test expects turning the
        // camera off to turn video conferencing off as well.
        Assert.False(reopened.AllowVideoConferencing);
        Assert.False(reopened.SafariEnableJavaScript);
        Assert.True(reopened.SafariEnablePopupBlock);
        Assert.Equal(SafariAcceptCookiesType.SafariAcceptsCookies_WhenVisited, reopened.SafariAcceptCookies);
        Assert.Equal(ParentalControlsRegionType.ParentalControlsRegion_JP, reopened.ParentalControlsRegion);
        Assert.Equal(300, reopened.AllowedMovieRatings);
    }

    [Fact]
    public void Job11_WiFi()
    {
        var profile = Profile();
        // The root's payload UUID is reused as the identity certificate and as a trusted
        // certificate of the enterprise network.
        var root = CertificatePayload.CreateWithCertificate(Root());
        var enterprise = new WirelessPayload { ServiceSetIdentifier = "Corp",
            EncryptionType = WirelessEncryptionType.WirelessEncryptionWPAEnterpriseType, IdentityCertificateUUID = root.UUID,
            ProxyType = WirelessProxyType.WirelessProxyManual, ProxyServer = "proxy.example.com", ProxyServerPort = 8080, ProxyPassword = "proxy-secret" };
        enterprise.EAPContent.AcceptPEAP = true;
        enterprise.EAPContent.AcceptTTLS = true;
        enterprise.EAPContent.Username = "jdoe";
        enterprise.EAPContent.OuterIdentity = "anonymous";
        enterprise.EAPContent.TLSAllowTrustExceptions = false;
        // Added as Guid.ToString gives it, in lower case; reopening gives it back in upper case.
        enterprise.EAPContent.TLSTrustedCertificateUUIDs.Add(root.UUID.ToString());
        enterprise.EAPContent.TLSTrustedServerNames.Add(new TrustedServerNamesHelper("radius.example.com"));
        var personal = new WirelessPayload { ServiceSetIdentifier = "Home",
            EncryptionType = WirelessEncryptionType.WirelessEncryptionWPAType, Password = "wifi-secret" };
        profile.CertificatePayloads.Add(root);
        profile.WirelessPayloads.Add(enterprise);
        profile.WirelessPayloads.Add(personal);

        var reopened = Reopen(profile).WirelessPayloads;
        var eap = reopened[0].EAPContent;
        Assert.Equal(WirelessEncryptionType.WirelessEncryptionWPAEnterpriseType, reopened[0].EncryptionType);
        Assert.Equal(root.UUID, reopened[0].IdentityCertificateUUID);
        // AcceptTLS was never set, so among the EAP types only PEAP and TTLS must be on.
        Assert.True(eap.AcceptPEAP && eap.AcceptTTLS && !eap.AcceptTLS);
        Assert.Equal("jdoe", eap.Username);
        Assert.Equal("anonymous", eap.OuterIdentity);
        Assert.False(eap.TLSAllowTrustExceptions);
        Assert.Equal(root.UUID.ToString().ToUpper(), eap.TLSTrustedCertificateUUIDs.Single());
        Assert.Equal("radius.example.com", eap.TLSTrustedServerNames.Single().ServerName);
        Assert.Equal(WirelessProxyType.WirelessProxyManual, reopened[0].ProxyType);
        Assert.Equal(8080, reopened[0].ProxyServerPort);
        Assert.Equal(WirelessEncryptionType.WirelessEncryptionWPAType, reopened[1].EncryptionType);
        Assert.Equal("wifi-secret", reopened[1].Password);
        // ToString must not show the proxy password, while the property list still keeps the Wi-Fi
        // password.
        Assert.DoesNotContain("proxy-secret", profile.ToString());

        // Replacing EAPContent and then clearing IsDirty shows the profile tracks the new content
        // object: a change to its trusted certificate list marks the profile dirty again.
        enterprise.EAPContent = new WirelessEAPContent();
        profile.IsDirty = false;
        enterprise.EAPContent.TLSTrustedCertificateUUIDs.Add(root.UUID.ToString());
        Assert.True(profile.IsDirty);
    }

    [Fact]
    public void Job12_VPN()
    {
        var profile = Profile();
        var l2tp = new VPNPayload { VPNConnectionName = "Office" };
        l2tp.PPPContent.RemoteAddress = "vpn.example.com";
        l2tp.PPPContent.AuthName = "jdoe";
        l2tp.PPPContent.AuthPassword = "ppp-secret";
        // The L2TP payload keeps the default VPNType, which reopens as L2TP, and stores its shared
        // secret and group name in the IPSec part.
        l2tp.IPSecContent.MachineAuthenticationType = VPNMachineAuthenticationType.VPNSharedSecretType;
        l2tp.IPSecContent.SharedSecret = "s3cret";
        l2tp.IPSecContent.LocalIdentifier = "group";
        l2tp.IPSecContent.UseHybridAuthentication = true;
        l2tp.ProxyContent.ProxyType = VPNProxyType.VPNProxyAutomatic;
        l2tp.ProxyContent.ProxyURL = "http://wpad.example.com/proxy.pac";
        // The Cisco payload uses certificate authentication with a random UUID that matches no
        // certificate payload in this profile, and that UUID is still expected back.
        var ipsec = new VPNPayload { VPNConnectionName = "Cisco", VPNType = VPNType.VPNTypeCiscoType };
        var certificateUUID = Guid.NewGuid();
        ipsec.IPSecContent.RemoteAddress = "ipsec.example.com";
        ipsec.IPSecContent.AuthPassword = "xauth-secret";
        ipsec.IPSecContent.MachineAuthenticationType = VPNMachineAuthenticationType.VPNCertificateType;
        ipsec.IPSecContent.CertificateUUID = certificateUUID;
        ipsec.IPSecContent.EnableVPNOnDemand = true;
        // A domain entry with nothing set reads back as Untitled Domain, the string Host puts in
        // the Application resources under UntitledDomain.
        ipsec.IPSecContent.VPNOnDemandDomains.Add(new PHBVPNOnDemandDomain());
        var juniper = new VPNPayload { VPNConnectionName = "SSL", VPNType = VPNType.VPNTypeJuniperSSLType };
        juniper.JuniperSSLContent.RemoteAddress = "ssl.example.com";
        juniper.JuniperSSLContent.Realm = "staff";
        profile.VPNPayloads.Add(l2tp);
        profile.VPNPayloads.Add(ipsec);
        profile.VPNPayloads.Add(juniper);

        var reopened = Reopen(profile).VPNPayloads;
        Assert.Equal("Office", reopened[0].VPNConnectionName);
        // With a connection name given, DisplayDescription must not be among the invalid property
        // names.
        Assert.DoesNotContain("DisplayDescription", reopened[0].InvalidPropertyNames);
        Assert.Equal(VPNType.VPNTypeL2TPType, reopened[0].VPNType);
        Assert.Equal("vpn.example.com", reopened[0].PPPContent.RemoteAddress);
        Assert.Equal("s3cret", reopened[0].IPSecContent.SharedSecret);
        Assert.Equal("group", reopened[0].IPSecContent.LocalIdentifier);
        Assert.True(reopened[0].IPSecContent.UseHybridAuthentication);
        Assert.Equal("http://wpad.example.com/proxy.pac", reopened[0].ProxyContent.ProxyURL);
        Assert.Equal(VPNType.VPNTypeCiscoType, reopened[1].VPNType);
        Assert.Equal(certificateUUID, reopened[1].IPSecContent.CertificateUUID);
        Assert.True(reopened[1].IPSecContent.EnableVPNOnDemand);
        Assert.Equal("Untitled Domain", reopened[1].IPSecContent.VPNOnDemandDomains.Single().Domain);
        Assert.Equal(VPNType.VPNTypeJuniperSSLType, reopened[2].VPNType);
        Assert.Equal("ssl.example.com", reopened[2].JuniperSSLContent.RemoteAddress);
        Assert.Equal("staff", reopened[2].JuniperSSLContent.Realm);
        // ToString must hide all three secrets: -secret matches both ppp-secret and xauth-secret,
        // and s3cret is the shared secret.
        var text = profile.ToString();
        Assert.DoesNotContain("s3cret", text);
        Assert.DoesNotContain("-secret", text);

        // A dictionary with an IPSec part but no authentication method must still be read, keeping
        // the remote address.
        var noMethod = new VPNPayload(new Dictionary<object, object> { { "VPNType", "IPSec" },
            { "IPSec", new Dictionary<object, object> { { "RemoteAddress", "ipsec.example.com" } } } });
        Assert.Equal("ipsec.example.com", noMethod.IPSecContent.RemoteAddress);
    }

    [Fact]
    public void Job13_Mail()
    {
        var profile = Profile();
        var imap = new EmailPayload { AccountDescription = "Work", IncomingMailServerName = "imap.example.com",
            OutgoingMailServerName = "smtp.example.com", IncomingMailUsername = "jdoe", IncomingMailPassword = "in",
            OutgoingMailPassword = "out", IncomingMailAuthenticationType = EmailAuthenticationType.PHBEmailAuthenticationPasswordType };
        // With no port given, IMAP over SSL is expected to come back on 993 and POP over SSL on
        // 995.
        imap.IncomingMailUseSSL = true;
        var pop = new EmailPayload { AccountType = EmailAccountType.PHBEmailAccountPOPType,
            IncomingMailServerName = "pop.example.com", OutgoingMailServerName = "smtp.example.com" };
        pop.IncomingMailUseSSL = true;
        profile.EmailPayloads.Add(imap);
        profile.EmailPayloads.Add(pop);

        var reopened = Reopen(profile).EmailPayloads;
        Assert.Equal("Work", reopened[0].AccountDescription);
        Assert.Equal(993, reopened[0].IncomingMailServerPort);
        Assert.Equal("in", reopened[0].IncomingMailPassword);
        Assert.Equal("out", reopened[0].OutgoingMailPassword);
        Assert.Equal(EmailAuthenticationType.PHBEmailAuthenticationPasswordType, reopened[0].IncomingMailAuthenticationType);
        Assert.Equal(EmailAccountType.PHBEmailAccountPOPType, reopened[1].AccountType);
        Assert.Equal(995, reopened[1].IncomingMailServerPort);
    }

    [Fact]
    public void Job14_ExchangeWithIdentity()
    {
        var profile = Profile();
        // The prompt answers from Answers in order and gives null once it is empty, so each
        // Enqueue puts a password ahead of a step that may ask: adding the identity, reopening it,
        // and reading its Identity.
        Answers.Enqueue("secret");
        var identity = CertificatePayload.CreateWithCertificate(Identity());
        var exchange = new ExchangePayload { Host = "mail.example.com", Domain = "CORP", UserName = "jdoe",
            IdentityCertificateUUID = identity.UUID, AuthCertCompatibility = true };
        profile.CertificatePayloads.Add(identity);
        profile.ExchangePayloads.Add(exchange);
        Answers.Enqueue("secret");

        var reopened = Reopen(profile).ExchangePayloads.Single();
        Assert.Equal("CORP", reopened.Domain);
        Assert.Equal(identity.UUID, reopened.IdentityCertificateUUID);
        // The reopened payload exposes the identity's name and, as IdentityData, the DER bytes of
        // its certificate that RawData returns.
        Assert.Equal("Test Identity", reopened.IdentityName);
        Assert.Equal(Identity().RawData, reopened.IdentityData);
        Answers.Enqueue("any");
        // Identity must give back the same certificate as identity.p12, compared by thumbprint.
        Assert.Equal(Identity().Thumbprint, reopened.Identity.Thumbprint);
    }

    [Fact]
    public void Job15_LDAP()
    {
        var profile = Profile();
        var ldap = new LDAPPayload { Hostname = "ldap.example.com", Username = "cn=reader" };
        // One search setting is added, yet the reopened payload has two: the test expects a new
        // LDAPPayload to start with one of SubTree scope, so the added one sits at index 1.
        ldap.SearchSettings.Add(new LDAPSearchSetting { Description = "People", SearchBase = "ou=people",
            Scope = LDAPSearchSettingScopeType.OneLevel });
        profile.LDAPPayloads.Add(ldap);

        var reopened = Reopen(profile).LDAPPayloads.Single();
        Assert.Equal("ldap.example.com", reopened.Hostname);
        Assert.Equal("cn=reader", reopened.Username);
        // UseSSL was never set and must read true.
        Assert.True(reopened.UseSSL);
        Assert.Equal(LDAPSearchSettingScopeType.SubTree, reopened.SearchSettings[0].Scope);
        Assert.Equal("ou=people", reopened.SearchSettings[1].SearchBase);
        Assert.Equal(LDAPSearchSettingScopeType.OneLevel, reopened.SearchSettings[1].Scope);
    }

    [Fact]
    public void Job16_CalDAV()
    {
        var profile = Profile();
        var calDAV = new CalDAVPayload { Hostname = "cal.example.com", Username = "jdoe", PrincipalURL = "https://cal.example.com/p/" };
        // With SSL off and no port set, CalDAV comes back on 8008.
        calDAV.UseSSL = false;
        profile.CalDAVPayloads.Add(calDAV);

        var reopened = Reopen(profile).CalDAVPayloads.Single();
        Assert.Equal("cal.example.com", reopened.Hostname);
        Assert.False(reopened.UseSSL);
        Assert.Equal(8008, reopened.Port);
        Assert.Equal("https://cal.example.com/p/", reopened.PrincipalURL);
    }

    [Fact]
    public void Job17_CardDAV()
    {
        var profile = Profile();
        var cardDAV = new CardDAVPayload { Hostname = "contacts.example.com", Password = "pw" };
        // With SSL off and no port set, CardDAV comes back on 8800, and the unset account
        // description takes the template text.
        cardDAV.UseSSL = false;
        profile.CardDAVPayloads.Add(cardDAV);

        var reopened = Reopen(profile).CardDAVPayloads.Single();
        Assert.Equal("contacts.example.com", reopened.Hostname);
        Assert.Equal("pw", reopened.Password);
        Assert.Equal(8800, reopened.Port);
        Assert.Equal("No description provided.", reopened.AccountDescription);
    }

    [Fact]
    public void Job18_SubscribedCalendar()
    {
        var profile = Profile();
        // Hostname holds the full calendar URL; the display name is built from the description,
        // giving Subscribed Calendar (Holidays).
        profile.CalSubPayloads.Add(new CalSubPayload { Description = "Holidays", Hostname = "https://cal.example.com/h.ics", UseSSL = true });

        var reopened = Reopen(profile).CalSubPayloads.Single();
        Assert.Equal("Subscribed Calendar (Holidays)", reopened.DisplayName);
        Assert.Equal("https://cal.example.com/h.ics", reopened.Hostname);
        Assert.True(reopened.UseSSL);
    }

    [Fact]
    public void Job19_WebClipIconAsPNG()
    {
        var jpeg = new MemoryStream();
        // An 8 by 8 bitmap is saved as JPEG so the payload receives an icon that is not PNG.
        new Bitmap(8, 8).Save(jpeg, ImageFormat.Jpeg);
        var profile = Profile();
        profile.WebClipPayloads.Add(new WebClipPayload(new Dictionary<object, object> {
            { "URL", "https://www.example.com/" }, { "Label", "Home" }, { "Icon", jpeg.ToArray() } }));

        var icon = (byte[])Written(profile, "com.apple.webClip.managed")["Icon"];
        // The written icon must begin with the first four bytes of the PNG signature, 0x89 then
        // PNG, so the JPEG has been re-encoded.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, icon.Take(4));
        var reopened = Reopen(profile).WebClipPayloads.Single();
        Assert.Equal("Home", reopened.Label);
        Assert.NotNull(reopened.Icon);
    }

    [Fact]
    public void Job20_Credentials()
    {
        var profile = Profile();
        profile.CertificatePayloads.Add(CertificatePayload.CreateWithCertificate(Root()));
        profile.CertificatePayloads.Add(CertificatePayload.CreateWithCertificate(Leaf()));
        // Only the PKCS#12 identity is expected to prompt: the answer is queued after the root and
        // leaf are added, and Answers must be empty once the identity is in.
        Answers.Enqueue("secret");
        profile.CertificatePayloads.Add(CertificatePayload.CreateWithCertificate(Identity()));
        Assert.Empty(Answers);
        // AllCertificates counts the two plain certificates and AllIdentities the one identity.
        Assert.Equal(2, profile.AllCertificates.Count);
        Assert.Single(profile.AllIdentities);

        var reopened = Reopen(profile).CertificatePayloads;
        var types = reopened.Select(c => c.ToDictionary()[Payload.kPayloadType]);
        // The payload types follow insertion order: root CA, plain certificate, PKCS#12.
        Assert.Equal(new[] { "com.apple.security.root", "com.apple.security.pkcs1", "com.apple.security.pkcs12" }, types);
        Assert.Equal(Root().Thumbprint, reopened[0].Certificate.Thumbprint);
        Assert.Equal(Leaf().Thumbprint, reopened[1].Certificate.Thumbprint);
        // Reading the reopened identity's certificate with its private key takes another answer.
        Answers.Enqueue("secret");
        Assert.True(reopened[2].Certificate.HasPrivateKey);
    }

    [Fact]
    public void Job21_SCEP()
    {
        var profile = Profile();
        var scep = new SCEPPayload { URL = "https://scep.example.com/", Name = "CA", Subject = "O=Example, CN=Device",
            Challenge = "c", Fingerprint = "00112233445566778899AABBCCDDEEFF", UseAsDigitalSignature = true, KeySize = 2048,
            SubjectAltNameType = SCEPSubjectAltNameType.DNSName, SubjectAltName = "device.example.com" };
        profile.SCEPPayloads.Add(scep);

        var reopened = Reopen(profile).SCEPPayloads.Single();
        // The subject keeps its parts but loses the space after the comma.
        Assert.Equal("O=Example,CN=Device", reopened.Subject);
        Assert.Equal("00112233445566778899AABBCCDDEEFF", reopened.Fingerprint);
        Assert.True(reopened.UseAsDigitalSignature);
        Assert.False(reopened.UseAsKeyEncipherment);
        Assert.Equal(2048, reopened.KeySize);
        Assert.Equal(SCEPSubjectAltNameType.DNSName, reopened.SubjectAltNameType);
        Assert.Equal("device.example.com", reopened.SubjectAltName);
        // AllIdentities counts the SCEP payload, the only identity source in this profile.
        Assert.Single(profile.AllIdentities);

        // An invalid fingerprint is written as null, which the property list leaves out.
        scep.Fingerprint = "ABC";
        // CAFingerprint is looked for inside the payload's own PayloadContent dictionary, not at
        // its top level.
        var content = (IDictionary<object, object>)Written(profile, SCEPPayload.kSCEPPayloadType)[Payload.kPayloadContent];
        Assert.False(content.ContainsKey("CAFingerprint"));
    }

    [Fact]
    public void Job22_APN()
    {
        var profile = Profile();
        var apn = new APNPayload();
        apn.MainItem.APNName = "internet";
        apn.MainItem.APNUsername = "user";
        apn.MainItem.APNPassword = "apn-secret";
        apn.MainItem.ProxyServer = "proxy.example.com";
        apn.MainItem.ProxyPort = 8080;
        profile.APNPayload = apn;

        var reopened = Reopen(profile).APNPayload.MainItem;
        Assert.Equal("internet", reopened.APNName);
        Assert.Equal("user", reopened.APNUsername);
        Assert.Equal("apn-secret", reopened.APNPassword);
        Assert.Equal("proxy.example.com", reopened.ProxyServer);
        Assert.Equal(8080, reopened.ProxyPort);
        // A clone of the reopened item must pass validation with no invalid property names.
        Assert.Empty(((APNItem)reopened.Clone()).InvalidPropertyNames);
        // ToString must not show the APN password, though the property list keeps it.
        Assert.DoesNotContain("apn-secret", profile.ToString());
    }

    [Fact]
    public void Job23_MDM()
    {
        var profile = Profile();
        var identity = Guid.NewGuid();
        var mdm = new MobileDeviceManagementPayload { ServerURL = "https://mdm.example.com/server", Topic = "com.example.mdm",
            CheckInURL = "https://mdm.example.com/checkin", IdentityCertificateUUID = identity, SignMessages = true };
        // Two rights are set, yet three come back: managing configuration profiles brings the
        // right to inspect them.
        mdm.CanManageConfigurationProfiles = true;
        mdm.CanEraseDevice = true;
        profile.MobileDeviceManagementPayloads.Add(mdm);

        var reopened = Reopen(profile).MobileDeviceManagementPayloads.Single();
        Assert.Equal(MobileDeviceManagementAccessRight.INSPECT_CONFIGURATION_PROFILES
            | MobileDeviceManagementAccessRight.MANAGE_CONFIGURATION_PROFILES
            | MobileDeviceManagementAccessRight.ERASE_DEVICE, reopened.AccessRights);
        Assert.Equal(identity, reopened.IdentityCertificateUUID);
        Assert.Equal("https://mdm.example.com/checkin", reopened.CheckInURL);
        Assert.True(reopened.SignMessages);
        // A new MDM payload, with no identity set, flags IdentityCertificateUUID as invalid.
        Assert.Contains("IdentityCertificateUUID", new MobileDeviceManagementPayload().InvalidPropertyNames);
    }

    [Fact]
    public void Job24_RawIdentity()
    {
        var profile = Profile();
        // CreateWithCertificate gets the identity with its private key, which Identity loads as
        // exportable.
        profile.RawIdentityPayloads.Add(RawIdentityPayload.CreateWithCertificate(Identity()));

        var content = (byte[])Written(profile, RawIdentityPayload.kRawIdentityPayloadType)[Payload.kPayloadContent];
        // A PKCS#12 file, whose key bag the runtime's own export encrypts.
        Assert.NotNull(Org.BouncyCastle.Asn1.Pkcs.Pfx.GetInstance(Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(content)).AuthSafe);
        var reopened = Reopen(profile).RawIdentityPayloads.Single();
        // Reopening must keep the PKCS#12 bytes exactly as written.
        Assert.Equal(content, reopened.ToDictionary()[Payload.kPayloadContent]);
    }

    [Fact]
    public void Job25_ValidationAndRemovedCertificates()
    {
        var profile = Profile();
        var root = CertificatePayload.CreateWithCertificate(Root());
        // Both the Wi-Fi and the MDM identity point at the root's payload, and the Wi-Fi trust
        // list holds its UUID in upper case.
        var wifi = new WirelessPayload { ServiceSetIdentifier = "Net", IdentityCertificateUUID = root.UUID };
        wifi.EAPContent.TLSTrustedCertificateUUIDs.Add(root.UUID.ToString().ToUpper());
        var mdm = new MobileDeviceManagementPayload { IdentityCertificateUUID = root.UUID };
        profile.CertificatePayloads.Add(root);
        profile.WirelessPayloads.Add(wifi);
        profile.MobileDeviceManagementPayloads.Add(mdm);
        // With the certificate present, neither payload flags these properties as invalid.
        Assert.DoesNotContain("ServiceSetIdentifier", wifi.InvalidPropertyNames);
        Assert.DoesNotContain("IdentityCertificateUUID", mdm.InvalidPropertyNames);

        // Removing the certificate payload must clear every reference to it: both identity UUIDs
        // go to Guid.Empty and the upper-case trusted UUID leaves the list, after which the MDM
        // payload flags its identity UUID as invalid.
        profile.CertificatePayloads.Remove(root);
        Assert.Empty(profile.CertificatePayloads);
        Assert.Empty(profile.AllCertificates);
        Assert.Equal(Guid.Empty, wifi.IdentityCertificateUUID);
        Assert.Empty(wifi.EAPContent.TLSTrustedCertificateUUIDs);
        Assert.Equal(Guid.Empty, mdm.IdentityCertificateUUID);
        Assert.Contains("IdentityCertificateUUID", mdm.InvalidPropertyNames);
    }
}
