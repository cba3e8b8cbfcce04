/*
 * Translates bootstrapper package identifiers into values of the Packages enum, maps those values
 * to display names, and answers "is it installed" questions from a shared PackageStates
 * dictionary. That dictionary starts empty and is filled by other code; the lookups only give
 * results once it holds the keys they read. IsInstalled treats a missing key as not installed. The
 * IsSqlServerInstalled, IsInFlowSqlInstanceInstalled and IsInFlowInstalled properties instead
 * throw "Detection has not been completed" when a key they reach is missing. The extension methods
 * at the end classify a nullable package value, such as the result of GetPackageFromString.
 */
using System;
using System.Collections.Generic;
using inFlowInstaller.Common;

namespace Renrenex.InFlow.InstallerUI
{
    static class PackageManager
    {
        /// <summary>
        /// x64 and x86 variants share one display name, so the name alone does not show which
        /// architecture a package is.
        /// </summary>
        private static readonly Dictionary<Packages, string> _friendlyNamesMap = new Dictionary<Packages, string>
        {
            { Packages.CrystalReports2010_x64, "Crystal Reports 2010" },
            { Packages.CrystalReports2010_x86, "Crystal Reports 2010" },
            { Packages.DotNetFramework35, "Microsoft .NET Framework 3.5 SP1" },
            { Packages.DotNetFramework46, "Microsoft .NET Framework 4.6" },
            { Packages.inFlowSetup_x64, "inFlow" },
            { Packages.inFlowSetup_x86, "inFlow" },
            { Packages.SQL2005_x64, "Microsoft SQL Server 2005" },
            { Packages.SQL2005_x86, "Microsoft SQL Server 2005" },
            { Packages.SQL2008R2_x64, "Microsoft SQL Server 2008 R2" },
            { Packages.SQL2008R2_x86, "Microsoft SQL Server 2008 R2" },
            { Packages.SQL2014_x64, "Microsoft SQL Server 2014" },
            { Packages.SQL2014_x86, "Microsoft SQL Server 2014" },
            { Packages.SQLLocalDB_x64, "Microsoft SQL Server 2014 LocalDB" },
            { Packages.SQLLocalDB_x86, "Microsoft SQL Server 2014 LocalDB" },
            { Packages.WindowsInstaller45_Server2003_X86, "Microsoft Windows Installer 4.5" },
            { Packages.WindowsInstaller45_Server2003_XP_X64, "Microsoft Windows Installer 4.5" },
            { Packages.WindowsInstaller45_Vista_Server2008_X64, "Microsoft Windows Installer 4.5" },
            { Packages.WindowsInstaller45_Vista_Server2008_X86, "Microsoft Windows Installer 4.5" },
            { Packages.WindowsInstaller45_XP_X86, "Microsoft Windows Installer 4.5" }
        };

        /// <summary>
        /// Keys are matched exactly with the default case-sensitive comparer. The two inFlow keys
        /// embed ProductDisplayVersion, which is read once when the class initializes, so they only
        /// match setup file names for that version.
        /// </summary>
        private static readonly Dictionary<string, Packages> _packageIdMap = new Dictionary<string, Packages>
        {
            { "CRRuntime_1306_x64.msi", Packages.CrystalReports2010_x64 },
            { "CRRuntime_1306_x86.msi", Packages.CrystalReports2010_x86 },
            { "DotNetFramework35", Packages.DotNetFramework35 },
            { "DotNetFramework46", Packages.DotNetFramework46 },
            { String.Format("inFlowSetup_{0}_x64.msi", inFlowBootstrapperApplication.ProductDisplayVersion), Packages.inFlowSetup_x64 },
            { String.Format("inFlowSetup_{0}_x86.msi", inFlowBootstrapperApplication.ProductDisplayVersion), Packages.inFlowSetup_x86 },
            { "SQL2005_x64.exe", Packages.SQL2005_x64 },
            { "SQL2005_x86.exe", Packages.SQL2005_x86 },
            { "SQL2008R2_x64.exe", Packages.SQL2008R2_x64 },
            { "SQL2008R2_x86.exe", Packages.SQL2008R2_x86 },
            { "SQL2014_x64.exe", Packages.SQL2014_x64 },
            { "SQL2014_x86.exe", Packages.SQL2014_x86 },
            { "SqlLocalDB_2014_SP1_x64.msi", Packages.SQLLocalDB_x64 },
            { "SqlLocalDB_2014_SP1_x86.msi", Packages.SQLLocalDB_x86 },
            { "WindowsInstaller45_XP_v3_x86.exe", Packages.WindowsInstaller45_XP_X86 },
            { "WindowsInstaller45_Server2003_v4_x86.exe", Packages.WindowsInstaller45_Server2003_X86 },
            { "WindowsInstaller45_Server2003_XP_v4_x64.exe", Packages.WindowsInstaller45_Server2003_XP_X64 },
            { "WindowsInstaller45_Vista_Server2008_v2_x86.msu", Packages.WindowsInstaller45_Vista_Server2008_X86 },
            { "WindowsInstaller45_Vista_Server2008_v2_x64.msu", Packages.WindowsInstaller45_Vista_Server2008_X64 }
        };

        /// <summary>
        /// Returns String.Empty for any enum value that has no entry in the name map, rather than
        /// throwing.
        /// </summary>
        public static string GetFriendlyName(this Packages package)
        {
            return _friendlyNamesMap.ContainsKey(package) ? _friendlyNamesMap[package] : String.Empty;
        }

        /// <summary>
        /// Returns null for an unknown identifier, so callers can pass the result straight to the
        /// nullable extension methods below. For example, "sql2005_x64.exe" yields null because the
        /// key differs in case from "SQL2005_x64.exe".
        /// </summary>
        public static Packages? GetPackageFromString(string packageId)
        {
            return _packageIdMap.ContainsKey(packageId) ? (Packages?)_packageIdMap[packageId] : null;
        }

        /// <summary>
        /// Only the property setter is private; the dictionary itself is mutable, so other code
        /// adds the detected state of each package to it.
        /// </summary>
        public static Dictionary<Packages, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState> PackageStates { get; private set; }

        static PackageManager()
        {
            // Starts empty, so every installed-state property below throws until entries have been
            // added for the keys it reads.
            PackageStates = new Dictionary<Packages, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState>();
        }

        /// <summary>
        /// Checks to see if current package is installed and is in Present state.
        /// </summary>
        /// <param name="package">Package Enum value to check against PackageStates dictionary.</param>
        /// <returns>True if package is install and is in Present state; False, otherwise.</returns>
        public static bool IsInstalled(this Packages package)
        {
            Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState state;
            // A package with no recorded state returns false here instead of throwing.
            return PackageStates.TryGetValue(package, out state) ? state == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present : false;
        }

        public static bool IsSqlServerInstalled
        {
            get
            {
                try
                {
                    // The dictionary indexer throws KeyNotFoundException when a key is missing,
                    // but || short-circuits. If SQL2014_x64 is Present, the result is true even
                    // when the later keys were never recorded. If SQL2014_x64 is Absent and
                    // SQL2014_x86 is missing, the lookup throws instead.
                    return PackageStates[Packages.SQL2014_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2014_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2008R2_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2008R2_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2005_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2005_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQLLocalDB_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQLLocalDB_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
                }
                catch
                {
                    // Any exception from the lookups above surfaces under this single message.
                    throw new Exception("Detection has not been completed");
                }
            }
        }

        public static bool IsInFlowSqlInstanceInstalled
        {
            get
            {
                try
                {
                    // Same check as IsSqlServerInstalled but without the LocalDB packages. A
                    // machine with only LocalDB present is therefore true there and false here.
                    return PackageStates[Packages.SQL2014_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2014_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2008R2_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2008R2_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2005_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.SQL2005_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
                }
                catch
                {
                    throw new Exception("Detection has not been completed");
                }
            }
        }

        public static bool IsInFlowInstalled
        {
            get
            {
                try
                {
                    // Needs both inFlow setup keys recorded unless the x64 package is already
                    // Present.
                    return PackageStates[Packages.inFlowSetup_x64] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present
                        || PackageStates[Packages.inFlowSetup_x86] == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present;
                }
                catch
                {
                    throw new Exception("Detection has not been completed");
                }
            }
        }

        public static bool IsInFlowServerInstalled
        {
            // Not derived from PackageStates; it stays false until some other code assigns it.
            get;
            set;
        }

        #region Package kinds

        public static bool IsWindowsInstaller45(this Packages? package)
        {
            // Comparing a null Packages? with an enum value gives false, so a null package, such
            // as an unknown identifier, is classified as none of these kinds.
            return package == Packages.WindowsInstaller45_Server2003_X86
                || package == Packages.WindowsInstaller45_Server2003_XP_X64
                || package == Packages.WindowsInstaller45_Vista_Server2008_X64
                || package == Packages.WindowsInstaller45_Vista_Server2008_X86
                || package == Packages.WindowsInstaller45_XP_X86;
        }

        public static bool IsSqlServer(this Packages? package)
        {
            // Includes the LocalDB packages, the same eight packages that IsSqlServerInstalled
            // checks.
            return package == Packages.SQL2014_x64
                || package == Packages.SQL2014_x86
                || package == Packages.SQL2008R2_x64
                || package == Packages.SQL2008R2_x86
                || package == Packages.SQL2005_x64
                || package == Packages.SQL2005_x86
                || package == Packages.SQLLocalDB_x64
                || package == Packages.SQLLocalDB_x86;
        }

        public static bool IsInFlowSetup(this Packages? package)
        {
            // Matches either architecture of the inFlow setup package.
            return package == Packages.inFlowSetup_x64
                || package == Packages.inFlowSetup_x86;
        }
        #endregion
    }
}
