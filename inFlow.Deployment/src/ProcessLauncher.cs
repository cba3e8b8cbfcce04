/*
 * Starts an executable without a window, waits for it to exit and returns its exit code,
 * optionally passing each line of standard output and error to callbacks. Every overload funnels
 * into the full Launch. That method builds the ProcessStartInfo, applies credentials, redirection
 * and any custom settings, then starts the process and waits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;

namespace inFlow.Deployment
{
    public static class ProcessLauncher
    {
        public static int LaunchProcessAsSystem(string path, Action<string> writeToLog = null, string arguments = null)
        {
            // Points the profile folders at the system profile under SystemRoot and clears
            // HOMEPATH, while USERNAME gets the name of the account running this code. Example:
            // with SystemRoot C:\Windows, APPDATA becomes
            // C:\Windows\System32\config\systemprofile\AppData\Roaming.
            Action<ProcessStartInfo> systemAccountSettings = startInfo =>
            {
                string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
                startInfo.EnvironmentVariables["USERPROFILE"] = string.Format(@"{0}\System32\config\systemprofile", systemRoot);
                startInfo.EnvironmentVariables["APPDATA"] = string.Format(@"{0}\System32\config\systemprofile\AppData\Roaming", systemRoot);
                startInfo.EnvironmentVariables["LOCALAPPDATA"] = string.Format(@"{0}\System32\config\systemprofile\AppData\Local", systemRoot);
                startInfo.EnvironmentVariables["HOMEPATH"] = string.Empty;
                startInfo.EnvironmentVariables["USERNAME"] = Environment.UserName;
            };

            // The same callback receives both output and error lines.
            return Launch(path, writeToLog, writeToLog, null, null, null, arguments, systemAccountSettings);
        }

        public static int Launch(string path, Action<string> writeToLog = null, string domain = null, string userName = null, string password = null, string arguments = null)
        {
            return Launch(path, writeToLog, writeToLog, domain, userName, password, arguments);
        }

        public static int Launch(string path, Action<string> writeToLog, Action<string> writeToErrorLog, string domain = null, string userName = null, string password = null, string arguments = null, Action<ProcessStartInfo> customActions = null)
        {
            // Redirection and line events are set up only when some callback is given.
            bool logging = (writeToLog != null || writeToErrorLog != null);
            // UseShellExecute must be false for redirection, credentials and environment variables
            // to work. The working directory is the executable's own folder.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Path.GetDirectoryName(path)
            };
            if (domain != null) startInfo.Domain = domain;
            if (userName != null)
            {
                startInfo.UserName = userName;
                // Loading the profile gives the process that user's registry hive and profile
                // variables.
                startInfo.LoadUserProfile = true;
            }
            if (password != null) startInfo.Password = ConvertToSecureString(password);
            if (arguments != null) startInfo.Arguments = arguments;

            if (logging) //needs to happen before customActions so overrides can work.
            {
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
            }
            // Runs last, so it can change anything set above, including redirection.
            customActions?.Invoke(startInfo);

            Process process = new Process {StartInfo = startInfo};
            if(logging) process.EnableRaisingEvents = true;

            if (writeToLog != null)
            {
                process.OutputDataReceived += (s, args) =>
                {
                    // A null Data marks the end of the stream and is not forwarded.
                    if(args.Data != null) writeToLog(args.Data);
                };
            }

            if (writeToErrorLog != null)
            {
                process.ErrorDataReceived += (s, args) =>
                {
                    if (args.Data != null) writeToErrorLog(args.Data);
                };
            }

            // Start throws if the process cannot be started, for example when the file is missing
            // or the credentials are rejected.
            process.Start();
            //Only do this in these special circumstances - BeginOutputReadLine/BeginErrorReadLine and WaitForExit can cause hangs
            //due to certain boxes having issues with an inFlow executable using WaitForExit.
            if (logging)
            {
                // Asynchronous reads may only begin after Start and only on redirected streams,
                // hence the same condition as the redirection.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            // Waits with no timeout. With asynchronous reading, the parameterless WaitForExit also
            // waits until both streams are drained, so every callback has run before the exit code
            // is read.
            process.WaitForExit();
            using (process) return process.ExitCode;
        }

        private static SecureString ConvertToSecureString(string strPassword)
        {
            SecureString safePassword = new SecureString();

            // An empty password yields an empty SecureString.
            if (strPassword.Length > 0)
            {
                foreach (char c in strPassword.ToCharArray())
                    safePassword.AppendChar(c);
            }
            return safePassword;
        }
    }
}
