/*
 * Tests the deployment helpers by writing values to the Windows registry, reading settings objects
 * back and running helper scripts from the TestData folder beside the test binaries. Registry
 * writes are undone in finally blocks, and profile keys get unique names, so runs do not leak into
 * each other. The SqlCmd test points InstallDir at TestData, so SqlCmdUtility launches the
 * LaunchUtil.exe found there, and the test then reads received.txt to see the command line it was
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using inFlow.Deployment;
using inFlowInstaller.Custom;
using Microsoft.Win32;
using Xunit;

namespace inFlow.Tests
{
    public class DeploymentTests
    {
        /// <summary>
        /// Scripts and files such as echo.sh and received.txt are looked up here, relative to where
        /// the test assembly runs.
        /// </summary>
        internal static readonly string TestDataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData");

        internal static RegistryKey LocalMachineKey(string path)
        {
            // Picking the view from the OS rather than the process means a 32-bit test host still
            // reaches the 64-bit HKLM branch on a 64-bit machine.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            // CreateSubKey opens the key if it already exists and creates it otherwise, returning
            // it writable; the caller disposes it.
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).CreateSubKey(path);
        }

        [Fact]
        public void AppServerConnectionInfoParsesAndFormats()
        {
            AppServerConnectionInfo info;
            // A bare host name parses with the default port and formats back without a port
            // suffix.
            Assert.True(AppServerConnectionInfo.TryParse("server", out info));
            Assert.Equal(AppServerConnectionInfo.DefaultAppServerPortStarting36, info.Port);
            Assert.Equal("server", info.ToString());

            // The text after the last colon is taken as the port, so an IPv6 host keeps its inner
            // colons: "fe80::1:5700" gives host "fe80::1" and port 5700.
            Assert.True(AppServerConnectionInfo.TryParse("fe80::1:5700", out info));
            Assert.Equal("fe80::1", info.HostName);
            Assert.Equal(5700, info.Port);
            Assert.Equal("fe80::1:5700", info.ToString());

            // A non-numeric port makes parsing fail and sets the out value to null.
            Assert.False(AppServerConnectionInfo.TryParse("server:port", out info));
            Assert.Null(info);
        }

        [Fact]
        public void DatabaseSettingsComeFromTheProfileKeyOrDefaults()
        {
            // A fresh GUID suffix gives each run its own profile key, so values left by earlier
            // runs cannot satisfy the asserts.
            string profile = "Test" + Guid.NewGuid().ToString("N");
            using (var key = LocalMachineKey(@"Software\inFlow Inventory\" + profile))
            {
                key.SetValue("Hostname", "dbhost");
                key.SetValue("Database", "Inventory");
            }

            var registry = new DatabaseSettingsRepositoryRegistry(profile);
            Assert.Equal("dbhost", registry.DatabaseHostName);
            Assert.Equal("Inventory", registry.DatabaseName);
            // Server, user name, custom connection string and bulk timeout were never written, so
            // each falls back to its default.
            Assert.Equal("INFLOWSQL", registry.Server);
            Assert.Equal("sa", registry.DatabaseUserName);
            Assert.Null(registry.CustomConnectionString);
            Assert.Equal(DatabaseSettingsRepositoryRegistry.DefaultBulkConnectionTimeout, registry.BulkConnectionTimeout);

            var memory = new DatabaseSettingsRepositoryMemory();
            Assert.Equal(new object[] { "inFlow", ".", "INFLOWSQL", "inFlow", "sa", 300, 1800 },
                new object[] { memory.DatabaseProfile, memory.DatabaseHostName, memory.Server, memory.DatabaseName, memory.DatabaseUserName, memory.BulkConnectionTimeout, memory.BackupConnectionTimeout });

            // With no custom string, the registry settings build a connection string of
            // host\server with integrated security and no attached file.
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(registry.ConnectionString);
            Assert.Equal(@"dbhost\INFLOWSQL", builder.DataSource);
            Assert.Equal("Inventory", builder.InitialCatalog);
            Assert.True(builder.IntegratedSecurity);
            Assert.Equal("", builder.AttachDBFilename);

            // With a null server and database and an .mdf path, the data source is the bare host,
            // there is no catalog and the file is attached.
            builder = new System.Data.SqlClient.SqlConnectionStringBuilder(
                new BasicDatabaseSettingsRepository("host", null, null, @"C:\data\inFlow.mdf").ConnectionString);
            Assert.Equal("host", builder.DataSource);
            Assert.Equal("", builder.InitialCatalog);
            Assert.Equal(@"C:\data\inFlow.mdf", builder.AttachDBFilename);
        }

        [Fact]
        public void DeploymentSettingsFollowInstallDirAndDatabaseEnvironment()
        {
            // The repository is created before the values are written, so these asserts expect
            // every property to read the registry when it is accessed.
            var settings = new DeploymentSettingsRepository();
            InFlowRegistryHelper.SetLocalMachineValue("InstallDir", "/opt/inflow");
            InFlowRegistryHelper.SetLocalMachineValue("DatabaseEnvironment", "LocalDB");
            try
            {
                Assert.Equal(Path.Combine("/opt/inflow", "LaunchUtil.exe"), settings.LaunchUtilPath);
                Assert.Equal(Path.Combine("/opt/inflow", "SqlCmd.exe"), settings.SqlCmdPath);
                Assert.Equal(Path.Combine(settings.ProgramDataDir, "Backup"), settings.BackupDir);
                Assert.True(settings.IsLocalDB);

                InFlowRegistryHelper.SetLocalMachineValue("DatabaseEnvironment", "Sql2099");
                // An environment name that is not recognised is expected to fall back to Sql2005.
                Assert.Equal(DatabaseEnvironment.Sql2005, settings.DatabaseEnvironment);
            }
            finally
            {
                // Writing null deletes each value, as the registry helper test shows, so the
                // machine is left as before.
                InFlowRegistryHelper.SetLocalMachineValue("InstallDir", null);
                InFlowRegistryHelper.SetLocalMachineValue("DatabaseEnvironment", null);
            }
        }

        [Fact]
        public void RegistryHelperSetsReadsAndDeletes()
        {
            InFlowRegistryHelper.SetCurrentUserValue("TestValue", "set");
            Assert.Equal("set", InFlowRegistryHelper.GetCurrentUserValue("TestValue", "default"));

            // Setting null removes the value, so the read falls back to the supplied default.
            InFlowRegistryHelper.SetCurrentUserValue("TestValue", null);
            Assert.Equal("default", InFlowRegistryHelper.GetCurrentUserValue("TestValue", "default"));
        }

        [Fact]
        public void ConfigurationFileHelperReadsAppSettings()
        {
            // These rely on appSettings in the test project's configuration; NotANumber cannot
            // convert to int, so the default of 7 comes back.
            Assert.Equal(42, ConfigurationFileHelper.Read("IntSetting", 7));
            Assert.Equal(7, ConfigurationFileHelper.Read("NotANumber", 7));
            Assert.Equal("text", ConfigurationFileHelper.Read("StringSetting", "default"));
            Assert.Equal("default", ConfigurationFileHelper.Read("Missing", "default"));
        }

        [Fact]
        public void ProcessLauncherReturnsExitCodeAndLogsOutput()
        {
            var output = new List<string>();
            var errors = new List<string>();

            // The quoted "two words" must reach the script as a single argument; the expected exit
            // code 3 and each stdout and stderr line come from echo.sh.
            int exitCode = ProcessLauncher.Launch(Path.Combine(TestDataDir, "echo.sh"), output.Add, errors.Add, arguments: "one \"two words\"");

            Assert.Equal(3, exitCode);
            Assert.Equal(new[] { "out: one" }, output);
            Assert.Equal(new[] { "err: two words" }, errors);
        }

        [Fact]
        public void SqlCmdUtilityPassesSqlCmdArgumentsToLaunchUtil()
        {
            var database = new DatabaseSettingsRepositoryMemory(databaseHostName: "dbhost");
            var utility = new SqlCmdUtility(database, new DeploymentSettingsRepository());
            string received = Path.Combine(TestDataDir, "received.txt");
            // InstallDir decides where SqlCmdUtility looks for LaunchUtil.exe and SqlCmd.exe, so
            // both resolve inside TestData.
            InFlowRegistryHelper.SetLocalMachineValue("InstallDir", TestDataDir);
            try
            {
                string result = utility.ExecuteScalar("SELECT \"name\"");
                string[] arguments = File.ReadAllLines(received);
                Assert.Equal(Path.Combine(TestDataDir, "SqlCmd.exe"), arguments[0]);
                // The server is host\INFLOWSQL and the database defaults to inFlow; each argument
                // is quoted, inner double quotes are doubled, and ExecuteScalar adds -R.
                Assert.Equal("-I \"-Sdbhost\\INFLOWSQL\" \"-dinFlow\" -R \"-QSELECT \"\"name\"\"\"", arguments[1]);
                // ExecuteScalar returns what the launched program printed, which is the argument
                // line it recorded.
                Assert.Equal(arguments[1], result);

                // Naming master overrides the default database, and a non-query call passes no -R.
                utility.ExecuteNonQuery("DROP TABLE t", "master");
                Assert.Equal("-I \"-Sdbhost\\INFLOWSQL\" \"-dmaster\" \"-QDROP TABLE t\"", File.ReadAllLines(received)[1]);
            }
            finally
            {
                InFlowRegistryHelper.SetLocalMachineValue("InstallDir", null);
            }
        }

        [Fact]
        public void PasswordGeneratorMixesEveryCharacterSet()
        {
            // Lengths 5 to 15 must each hold at least one character from all four sets; the sets
            // leave out I, O, i, o, 0 and 1.
            for (int length = 5; length <= 15; length++)
            {
                string password = PasswordGenerator.GenerateStrongPassword(length);
                Assert.Equal(length, password.Length);
                Assert.Contains(password, c => "ABCDEFGHJKLMNPQRSTUVWXYZ".Contains(c));
                Assert.Contains(password, c => "abcdefghjklmnpqrstuvwxyz".Contains(c));
                Assert.Contains(password, c => "23456789".Contains(c));
                Assert.Contains(password, c => "@#".Contains(c));
                Assert.All(password, c => Assert.Contains(c, "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjklmnpqrstuvwxyz23456789@#"));
            }

            // Below five characters, four sets cannot all be mixed in, so a plain Exception is
            // expected.
            Assert.Throws<Exception>(() => PasswordGenerator.GenerateStrongPassword(4));
        }
    }
}
