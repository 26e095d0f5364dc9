using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using Com.Apple.CoreFoundation;
using Com.Apple.DTConfigKit;
using NLog;
using NLog.Config;
using NLog.Targets;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Xunit;

// The host program's part, as example/ does it: the settings, a password prompt that answers
// from a queue the test fills, and the Application with its resources.
public class Host
{
    public static readonly Queue<string> Answers = new Queue<string>();
    public static readonly MemoryTarget Log = new MemoryTarget("log") { Layout = "${message}" };
    public static readonly string DataHome = Path.Combine(Path.GetTempPath(), "dtconfigkit-tests-" + Guid.NewGuid());

    public Host()
    {
        var logging = new LoggingConfiguration();
        logging.AddRuleForAllLevels(Log);
        LogManager.Configuration = logging;
        ConfigKitSettings.Log = LogManager.GetLogger("tests");
        ConfigKitSettings.PasswordPrompt = (verify, caption) => Answers.Count > 0 ? Answers.Dequeue() : null;
        new Application().Resources["UntitledDomain"] = "Untitled Domain";
        // Save() writes under the local application data folder, which Mono takes from here.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
        ConfigKitSettings.ApplicationKeyPair = (RSACryptoServiceProvider)Identity().PrivateKey;
        ConfigKitSettings.ApplicationCertificate = Identity();
    }

    public static string DataPath(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
    public static X509Certificate2 Root() => new X509Certificate2(DataPath("ca.cer"));
    public static X509Certificate2 Leaf() => new X509Certificate2(DataPath("leaf.cer"));
    public static X509Certificate2 Identity() =>
        new X509Certificate2(File.ReadAllBytes(DataPath("identity.p12")), "secret", X509KeyStorageFlags.Exportable);

    public static ConfigurationProfile Profile() => new ConfigurationProfile { Identifier = "com.example.test" };

    public static ConfigurationProfile Sample()
    {
        var profile = new ConfigurationProfile();
        profile.Load(new Uri(DataPath("Sample.mobileconfig")));
        return profile;
    }

    public static IDictionary<object, object> Read(string xml) =>
        CFConverter.ManagedPropertyListFromXMLData(Encoding.UTF8.GetBytes(xml));

    // Writes the profile as the library does and opens the text again with the library's reader.
    public static ConfigurationProfile Reopen(ConfigurationProfile profile) =>
        new ConfigurationProfile(Read(profile.PropertyListRepresentation));

    // The dictionaries of the profile's payloads, as written, whose PayloadType is the one given.
    public static IDictionary<object, object> Written(ConfigurationProfile profile, string payloadType) =>
        ((List<object>)Read(profile.PropertyListRepresentation)[Payload.kPayloadContent])
            .Cast<IDictionary<object, object>>().Single(d => (string)d[Payload.kPayloadType] == payloadType);

    // Checks a CMS signature against the certificate and returns the signed content.
    public static byte[] VerifiedContent(byte[] signed, X509Certificate2 certificate)
    {
        var cms = new CmsSignedData(signed);
        var signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
        Assert.True(signer.Verify(DotNetUtilities.FromX509Certificate(certificate)));
        return (byte[])cms.SignedContent.GetContent();
    }

    public static string StandardErrorOf(Action action)
    {
        var saved = Console.Error;
        var captured = new StringWriter();
        Console.SetError(captured);
        try {
            action();
        } finally {
            Console.SetError(saved);
        }
        return captured.ToString();
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<Host>
{
}
