// Does the host program's part (settings, the Application with its resources), then opens a
// profile, prints it and writes it with SaveTo. Usage: Example.exe [IN.mobileconfig] OUT.mobileconfig
using System;
using System.IO;
using System.Windows;
using Com.Apple.DTConfigKit;
using NLog;
using NLog.Config;
using NLog.Targets;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: Example.exe [IN.mobileconfig] OUT.mobileconfig");
            return 2;
        }

        var logging = new LoggingConfiguration();
        logging.AddRuleForAllLevels(new ConsoleTarget("console") { Error = true });
        LogManager.Configuration = logging;
        ConfigKitSettings.Log = LogManager.GetLogger("DTConfigKit");
        ConfigKitSettings.PasswordPrompt = (verify, caption) =>
        {
            Console.Error.Write((caption ?? "Password") + ": ");
            return Console.ReadLine();
        };
        new Application().Resources["UntitledDomain"] = "Untitled Domain";

        var profile = new ConfigurationProfile();
        if (args.Length == 2)
        {
            profile.Load(new Uri(Path.GetFullPath(args[0])));
        }
        Console.WriteLine(profile.ToString());
        profile.SaveTo(args[args.Length - 1]);
        return 0;
    }
}
