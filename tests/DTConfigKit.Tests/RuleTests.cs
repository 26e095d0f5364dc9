/*
 * Exercises the payload validators, the profile's removal settings on write and reread, dirty
 * tracking, retention of unrecognised content, template round trips and the PKCS#12 passphrase
 * prompt. Shared helpers such as Profile, Sample, Read, Reopen, Answers and StandardErrorOf come
 * from the statically imported Host class. Flags drives most of the validator checks by applying a
 * breaking change and then a repairing one to a single property. The class sits in the "host"
 * xUnit collection, so xUnit does not run it in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Com.Apple.CoreFoundation;
using Com.Apple.DTConfigKit;
using Xunit;
using static Host;

// The rules, branches and error paths that the jobs rest on.
[Collection("host")]
public class RuleTests
{
    /// <summary>
    /// Applies the invalid change before the valid one, so the second assertion proves the name is
    /// removed and not merely absent. The collection is read once and checked after each action, so
    /// the payload must keep updating that same instance.
    /// </summary>
    static void Flags(ObservableCollection<string> invalidNames, string name, Action makeInvalid, Action makeValid)
    {
        makeInvalid();
        Assert.Contains(name, invalidNames);
        makeValid();
        Assert.DoesNotContain(name, invalidNames);
    }

    [Fact]
    public void Validators_ListInvalidPropertiesAndClearThemWhenValid()
    {
        var exchange = new ExchangePayload();
        var names = exchange.InvalidPropertyNames;
        Flags(names, "Identifier", () => exchange.Identifier = "", () => exchange.Identifier = "com.example");
        // A version of 0 is rejected and 1 is accepted.
        Flags(names, "VersionNumber", () => exchange.VersionNumber = 0, () => exchange.VersionNumber = 1);
        Flags(names, "DisplayName", () => exchange.DisplayName = "", () => exchange.DisplayName = "Mail");
        Flags(names, "DisplayDescription", () => exchange.DisplayDescription = null, () => exchange.DisplayDescription = "Mail");
        Flags(names, "Host", () => exchange.Host = "", () => exchange.Host = "mail.example.com");

        var profile = new ConfigurationProfile();
        names = profile.InvalidPropertyNames;
        Flags(names, "ProfileRemovalPassword", () => profile.ProfileRemovalPassword = "", () => profile.ProfileRemovalPassword = "pw");
        // A removal date of today is flagged and tomorrow clears it, matching the one-day rule in
        // the removal test below.
        Flags(names, "ProfileAutoRemovalDate", () => profile.ProfileAutoRemovalDate = DateTime.Today,
            () => profile.ProfileAutoRemovalDate = DateTime.Today.AddDays(1));
        // An interval of 0.5 is flagged and 1 clears it, so fractions under one are rejected.
        Flags(names, "ProfileAutoRemovalInterval", () => profile.ProfileAutoRemovalInterval = 0.5, () => profile.ProfileAutoRemovalInterval = 1);

        var calSub = new CalSubPayload();
        Flags(calSub.InvalidPropertyNames, "Hostname", () => calSub.Hostname = "", () => calSub.Hostname = "h");
        var calDAV = new CalDAVPayload();
        // CalDAV is broken with null rather than an empty string, so null is also caught.
        Flags(calDAV.InvalidPropertyNames, "Hostname", () => calDAV.Hostname = null, () => calDAV.Hostname = "h");
        var cardDAV = new CardDAVPayload();
        Flags(cardDAV.InvalidPropertyNames, "Hostname", () => cardDAV.Hostname = "", () => cardDAV.Hostname = "h");
        var ldap = new LDAPPayload();
        Flags(ldap.InvalidPropertyNames, "Hostname", () => ldap.Hostname = "", () => ldap.Hostname = "h");

        var mail = new EmailPayload();
        names = mail.InvalidPropertyNames;
        Flags(names, "AccountDescription", () => mail.AccountDescription = "", () => mail.AccountDescription = "Work");
        // The flagged names are IncomingMailServer and OutgoingMailServer, not the names of the
        // setters used here.
        Flags(names, "IncomingMailServer", () => mail.IncomingMailServerName = "", () => mail.IncomingMailServerName = "in");
        Flags(names, "OutgoingMailServer", () => mail.OutgoingMailServerName = "", () => mail.OutgoingMailServerName = "out");

        var mdm = new MobileDeviceManagementPayload();
        names = mdm.InvalidPropertyNames;
        // "http" is rejected and "HTTPS" in capitals is accepted, so the scheme check ignores
        // case.
        Flags(names, "ServerURL", () => mdm.ServerURL = "http://mdm", () => mdm.ServerURL = "HTTPS://mdm");
        // An empty CheckInURL clears the flag, so it may be left blank but not set to http.
        Flags(names, "CheckInURL", () => mdm.CheckInURL = "http://mdm", () => mdm.CheckInURL = "");
        Flags(names, "Topic", () => mdm.Topic = "", () => mdm.Topic = "t");
        Flags(names, "IdentityCertificateUUID", () => mdm.IdentityCertificateUUID = Guid.Empty, () => mdm.IdentityCertificateUUID = Guid.NewGuid());
        // AccessRights of 0 is flagged, and setting CanQueryDeviceInfo alone clears it, so that
        // flag feeds the access-rights value.
        Flags(names, "AccessRights", () => mdm.AccessRights = 0, () => mdm.CanQueryDeviceInfo = true);

        var scep = new SCEPPayload();
        names = scep.InvalidPropertyNames;
        Flags(names, "URL", () => scep.URL = "", () => scep.URL = "https://scep");
        Flags(names, "Name", () => scep.Name = "", () => scep.Name = "CA");
        // A short fingerprint is flagged while an empty one passes, so the field is optional.
        Flags(names, "Fingerprint", () => scep.Fingerprint = "0011", () => scep.Fingerprint = "");
        // Both strings are 32 characters long; 'G' is not a hex digit and 'A' is, so the
        // characters are checked as well as the length.
        Flags(names, "Fingerprint", () => scep.Fingerprint = new string('G', 32), () => scep.Fingerprint = new string('A', 32));
        // "no terms" has no key=value part and is flagged, while "CN=Device" passes.
        Flags(names, "Subject", () => scep.Subject = "no terms", () => scep.Subject = "CN=Device");
        Flags(names, "Retries", () => scep.Retries = 0, () => scep.Retries = 1);
        // Retries must be at least 1, while a RetryDelay of 0 is allowed and -1 is not.
        Flags(names, "RetryDelay", () => scep.RetryDelay = -1, () => scep.RetryDelay = 0);

        var webClip = new WebClipPayload();
        Flags(webClip.InvalidPropertyNames, "Label", () => webClip.Label = "", () => webClip.Label = "Home");
        // ftp is rejected while facetime and tel schemes are accepted, and text that does not
        // parse as a URL is flagged.
        Flags(webClip.InvalidPropertyNames, "URL", () => webClip.URL = "ftp://example.com", () => webClip.URL = "facetime://a");
        Flags(webClip.InvalidPropertyNames, "URL", () => webClip.URL = "not a url", () => webClip.URL = "tel:123");

        var wifi = new WirelessPayload();
        names = wifi.InvalidPropertyNames;
        // Trailing whitespace gets its own name, separate from the one used for an empty SSID.
        Flags(names, "ServiceSetIdentifier_TrailingWhitespace", () => wifi.ServiceSetIdentifier = "Net ", () => wifi.ServiceSetIdentifier = "Net");
        Flags(names, "ServiceSetIdentifier", () => wifi.ServiceSetIdentifier = "", () => wifi.ServiceSetIdentifier = "Net");
        Flags(names, "ProxyServer", () => wifi.ProxyServer = "", () => wifi.ProxyServer = "proxy");

        // Custom SSL is selected, yet the PPP and IPSec contents of the same payload are still
        // reachable and checked on their own.
        var vpn = new VPNPayload { VPNType = VPNType.VPNTypeCustomSSLType };
        var custom = vpn.CustomSSLContent;
        Flags(custom.InvalidPropertyNames, "RemoteAddress", () => custom.RemoteAddress = "", () => custom.RemoteAddress = "r");
        Flags(custom.InvalidPropertyNames, "VPNIdentifier", () => custom.VPNIdentifier = "", () => custom.VPNIdentifier = "com.example.vpn");
        Flags(vpn.PPPContent.InvalidPropertyNames, "RemoteAddress", () => vpn.PPPContent.RemoteAddress = "", () => vpn.PPPContent.RemoteAddress = "r");
        var ipsec = vpn.IPSecContent;
        // Certificate authentication is selected first, so an empty CertificateUUID is flagged and
        // a new one clears it.
        ipsec.MachineAuthenticationType = VPNMachineAuthenticationType.VPNCertificateType;
        Flags(ipsec.InvalidPropertyNames, "RemoteAddress", () => ipsec.RemoteAddress = "", () => ipsec.RemoteAddress = "r");
        Flags(ipsec.InvalidPropertyNames, "CertificateUUID", () => ipsec.CertificateUUID = Guid.Empty, () => ipsec.CertificateUUID = Guid.NewGuid());
        // Under shared-secret authentication the check is reversed: a non-empty CertificateUUID is
        // now listed as invalid.
        ipsec.MachineAuthenticationType = VPNMachineAuthenticationType.VPNSharedSecretType;
        ipsec.CertificateUUID = Guid.NewGuid();
        Assert.Contains("CertificateUUID", ipsec.InvalidPropertyNames);

        var apn = new APNItem();
        Flags(apn.InvalidPropertyNames, "APNName", () => apn.APNName = "", () => apn.APNName = "internet");
        Flags(apn.InvalidPropertyNames, "APNUsername", () => apn.APNUsername = "", () => apn.APNUsername = "u");
        Flags(apn.InvalidPropertyNames, "APNPassword", () => apn.APNPassword = "", () => apn.APNPassword = "p");

        var proxy = new PHBVPNProxyContent { ProxyType = VPNProxyType.VPNProxyManual };
        // A manual proxy fails with no server, fails with only a server, and passes once a
        // username is added. Switching the same values to automatic makes it fail again.
        Assert.False(proxy.validate());
        proxy.ProxyServer = "proxy";
        Assert.False(proxy.validate());
        proxy.ProxyUsername = "user";
        Assert.True(proxy.validate());
        proxy.ProxyType = VPNProxyType.VPNProxyAutomatic;
        Assert.False(proxy.validate());
    }

    [Fact]
    public void RemovalRules_RoundTripAndFallBack()
    {
        var profile = Profile();
        profile.ProfileRemovableType = ProfileRemovableType.ProfileRemovable_Never;
        profile.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_AfterInterval;
        profile.ProfileAutoRemovalInterval = 10;
        // An interval of 10 days is written as 864000 seconds (10 × 86400).
        var written = Read(profile.PropertyListRepresentation);
        Assert.Equal(true, written["PayloadRemovalDisallowed"]);
        Assert.Equal(864000.0, written["DurationUntilRemoval"]);
        var reopened = Reopen(profile);
        Assert.Equal(ProfileRemovableType.ProfileRemovable_Never, reopened.ProfileRemovableType);
        Assert.Equal(ProfileAutoRemovableType.ProfileAutoRemovable_AfterInterval, reopened.ProfileAutoRemovableType);
        Assert.Equal(10, reopened.ProfileAutoRemovalInterval);
        // A reopened profile reads back an empty ConsentText.
        Assert.Equal("", reopened.ConsentText);

        // Authentication without a password is written as always removable; a date that is not
        // at least a day ahead is left out.
        profile.ProfileRemovableType = ProfileRemovableType.ProfileRemovable_WithAuthentication;
        profile.ProfileRemovalPassword = "";
        profile.ProfileAutoRemovableType = ProfileAutoRemovableType.ProfileAutoRemovable_OnDate;
        profile.ProfileAutoRemovalDate = DateTime.Today;
        written = Read(profile.PropertyListRepresentation);
        Assert.Equal(false, written["PayloadRemovalDisallowed"]);
        // Writing also changes the in-memory removable type to Always, not just the written flag.
        Assert.Equal(ProfileRemovableType.ProfileRemovable_Always, profile.ProfileRemovableType);
        Assert.False(written.ContainsKey("RemovalDate"));
        // The profile holds no payloads, so its content list is written but empty.
        Assert.Empty((List<object>)written[Payload.kPayloadContent]);
        // Because the date was left out, reopening falls back to never removing automatically.
        Assert.Equal(ProfileAutoRemovableType.ProfileAutoRemovable_Never, Reopen(profile).ProfileAutoRemovableType);
    }

    [Fact]
    public void DirtyFlag_FollowsChangesOfAttachedPayloads()
    {
        var profile = Sample();
        // A file location is set before the flag is cleared, and a change to a payload that is not
        // attached must leave the flag false.
        profile.FileUri = new Uri(Path.GetTempFileName());
        profile.IsDirty = false;
        Assert.False(profile.IsDirty);
        new CalDAVPayload().Hostname = "not attached";
        Assert.False(profile.IsDirty);

        // The flag is cleared before each change, so each assertion credits only that one change.
        Action<Action> marks = change => {
            profile.IsDirty = false;
            change();
            Assert.True(profile.IsDirty);
        };
        marks(() => profile.DisplayName = "Renamed");
        marks(() => profile.CalDAVPayloads.Single().Hostname = "changed");
        marks(() => profile.VPNPayloads.Single().PPPContent.AuthName = "changed");
        marks(() => profile.WirelessPayloads.Single().EAPContent.Username = "changed");
        // Adding to a collection nested two levels inside a payload counts as a change.
        marks(() => profile.WirelessPayloads.Single().EAPContent.TLSTrustedServerNames.Add(new TrustedServerNamesHelper("r")));
        marks(() => profile.RestrictionPayload.AllowSafari = false);
        marks(() => profile.APNPayload.MainItem.APNName = "changed");
        // Removing payloads from a list also marks the profile.
        marks(() => profile.LDAPPayloads.Clear());
    }

    [Fact]
    public void UnknownPayloadTypesAndKeys_AreKeptAsUnknownKeys()
    {
        var profile = Sample();
        // Loading the sample logs the payload type it does not recognise instead of failing.
        Assert.Contains(Log.Logs, line => line.Contains("com.example.unknown"));
        Assert.Equal(17, profile.Payloads.Count);
        // The pair must match both key and value among the profile's UnknownKeys.
        Assert.Contains(new KeyValuePair<object, object>(Payload.kPayloadUUID, "0A1B2C3D-0000-4000-8000-000000000019"), profile.UnknownKeys);

        // The converter's types: int, long beyond the int range, and dates in local time.
        var nested = (List<object>)((IDictionary<object, object>)((List<object>)profile.UnknownKeys.Single(pair => (string)pair.Key == "SomethingUnknown").Value)[0])["nested"];
        // 5000000000 is above int.MaxValue (2147483647), so it comes back as a long while 1 stays
        // an int. The date is compared after converting to local time.
        Assert.Equal(new object[] { 1, 5000000000L, new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime() }, nested);
    }

    [Fact]
    public void NewPayloadsFromTemplates_ReadBackTheSame()
    {
        Action<Payload, Func<IDictionary<object, object>, Payload>> same = (payload, load) => {
            // Writes the payload as XML, parses it back, rebuilds it with the given loader and
            // writes again. Equal strings mean every key survived unchanged.
            var written = CFConverter.XMLStringFromManagedPropertyList(payload.ToDictionary());
            Assert.Equal(written, CFConverter.XMLStringFromManagedPropertyList(load(Read(written)).ToDictionary()));
        };
        var certificate = new CertificatePayload();
        // Certificate and raw-identity payloads are set up with Initialize and rebuilt through
        // their static CreateWithDictionary methods instead of a constructor.
        certificate.Initialize();
        var rawIdentity = new RawIdentityPayload();
        rawIdentity.Initialize();
        same(certificate, CertificatePayload.CreateWithDictionary);
        same(rawIdentity, RawIdentityPayload.CreateWithDictionary);
        same(new ExchangePayload(), d => new ExchangePayload(d));
        same(new CalSubPayload(), d => new CalSubPayload(d));
        same(new CalDAVPayload(), d => new CalDAVPayload(d));
        same(new CardDAVPayload(), d => new CardDAVPayload(d));
        same(new EmailPayload(), d => new EmailPayload(d));
        same(new LDAPPayload(), d => new LDAPPayload(d));
        same(new MobileDeviceManagementPayload(), d => new MobileDeviceManagementPayload(d));
        same(new PasswordPayload(), d => new PasswordPayload(d));
        same(new RestrictionPayload(), d => new RestrictionPayload(d));
        same(new SCEPPayload(), d => new SCEPPayload(d));
        same(new VPNPayload(), d => new VPNPayload(d));
        same(new WebClipPayload(), d => new WebClipPayload(d));
        same(new WirelessPayload(), d => new WirelessPayload(d));
        same(new APNPayload(), d => new APNPayload(d));
        same(new ConfigurationProfile(), d => new ConfigurationProfile(d));
    }

    [Fact]
    public void PasswordPrompt_WrongAnswersAskAgainAndCancelGivesNothing()
    {
        var pkcs12 = File.ReadAllBytes(DataPath("identity.p12"));
        var credential = CertificatePayload.CreateWithDictionary(new Dictionary<object, object> {
            { Payload.kPayloadType, CertificatePayload.kSecurityCertificatePKCS12PayloadType }, { Payload.kPayloadContent, pkcs12 } });
        // The first queued answer is wrong, which shows the mismatch message and prompts again;
        // the second is accepted, so the private key loads.
        Answers.Enqueue("wrong");
        Answers.Enqueue("secret");
        var shown = StandardErrorOf(() => Assert.True(credential.Certificate.HasPrivateKey));
        Assert.Contains("Passwords do not match. Please re-enter your password.", shown);

        var exchange = new ExchangePayload(new Dictionary<object, object> { { "Certificate", pkcs12 } });
        Answers.Enqueue("wrong");
        // After one wrong answer with nothing else queued, Identity comes back null.
        shown = StandardErrorOf(() => Assert.Null(exchange.Identity));
        Assert.Contains("Passwords do not match", shown);
        // Every queued answer has been consumed by the prompts above.
        Assert.Empty(Answers);

        // With no answer queued, creating a payload from an identity throws with this exact
        // message.
        var cancelled = Assert.Throws<Exception>(() => CertificatePayload.CreateWithCertificate(Identity()));
        Assert.Equal("Could not get certificate passphrase from password store.", cancelled.Message);
    }
}
