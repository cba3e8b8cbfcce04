using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Renrenex.InFlow.InstallerUI;

// Burn creates this class when it loads the assembly named in BootstrapperCore.config.
[assembly: BootstrapperApplication(typeof(inFlowBootstrapperApplication))]
[assembly: InternalsVisibleTo("inFlow.Tests")]
