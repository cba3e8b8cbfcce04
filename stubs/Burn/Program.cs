// Stand-in for Burn's start: reads the command, variables and packages from the command line,
// loads the bootstrapper application named in its BootstrapperCore.config into an application
// domain of its own, as Burn's managed host does, and runs the engine until Quit.
using System;
using System.IO;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public static class Program
    {
        private const string Usage = "Burn.exe <folder of the bootstrapper application> [-uninstall] [-display:full|none|embedded] [-relation:none|upgrade] [-resume:none|reboot] [-fail:<PackageId>[:<code>]] [-restart:<PackageId>] [<PackageId>=Present|Absent] [<Variable>=<Value>]";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var engine = new BurnEngine();
            Command command = ParseCommandLine(args.Skip(1).ToArray(), engine);

            string folder = Path.GetFullPath(args[0]);
            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config") };
            AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            var factory = (BootstrapperApplicationFactory)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, "BootstrapperCore.dll"), typeof(BootstrapperApplicationFactory).FullName);
            engine.Application = factory.Create(engine, ref command);

            // The application runs on a thread of its own; if it dies, so does the setup.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                Console.Error.WriteLine("The bootstrapper application failed: {0}", e.ExceptionObject);
                Environment.Exit(-1);
            };

            engine.Application.OnStartup();
            int exitCode = engine.RunLoop();
            engine.Application.OnShutdown();
            if (engine.RestartAfterQuit)
            {
                Console.WriteLine("The machine would be restarted now.");
            }
            return exitCode;
        }

        /// <summary>
        /// Reads the switches into a Command, and the Name=Value pairs into the engine's packages
        /// (the value Present or Absent) and variables (any other value).
        /// </summary>
        public static Command ParseCommandLine(string[] args, BurnEngine engine)
        {
            LaunchAction action = LaunchAction.Install;
            Display display = Display.Full;
            RelationType relation = RelationType.None;
            ResumeType resume = ResumeType.None;

            foreach (string arg in args)
            {
                if (arg == "-uninstall")
                {
                    action = LaunchAction.Uninstall;
                }
                else if (arg.StartsWith("-display:"))
                {
                    display = (Display)Enum.Parse(typeof(Display), arg.Substring("-display:".Length), true);
                }
                else if (arg.StartsWith("-relation:"))
                {
                    relation = (RelationType)Enum.Parse(typeof(RelationType), arg.Substring("-relation:".Length), true);
                }
                else if (arg.StartsWith("-resume:"))
                {
                    resume = (ResumeType)Enum.Parse(typeof(ResumeType), arg.Substring("-resume:".Length), true);
                }
                else if (arg.StartsWith("-fail:"))
                {
                    // Windows Installer's fatal error 1603 unless a code follows the id.
                    string[] failure = arg.Substring("-fail:".Length).Split(':');
                    engine.FailingPackages[failure[0]] = failure.Length > 1 ? int.Parse(failure[1]) : 1603;
                }
                else if (arg.StartsWith("-restart:"))
                {
                    engine.RestartingPackages.Add(arg.Substring("-restart:".Length));
                }
                else if (arg.Contains("="))
                {
                    string name = arg.Substring(0, arg.IndexOf('='));
                    string value = arg.Substring(name.Length + 1);
                    if (value == "Present" || value == "Absent")
                    {
                        engine.Packages.Add(new System.Collections.Generic.KeyValuePair<string, PackageState>(name, (PackageState)Enum.Parse(typeof(PackageState), value)));
                    }
                    else
                    {
                        engine[name] = value;
                    }
                }
                else
                {
                    throw new ArgumentException("Unknown argument: " + arg + Environment.NewLine + Usage);
                }
            }

            // Command keeps its values in private fields, which Burn fills from native code.
            object boxed = new Command();
            SetField(boxed, "action", action);
            SetField(boxed, "display", display);
            SetField(boxed, "relation", relation);
            SetField(boxed, "resume", resume);
            SetField(boxed, "wzCommandLine", string.Join(" ", args));
            return (Command)boxed;
        }

        private static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(command, value);
        }
    }
}
