// Stand-in for Burn's engine: the IBootstrapperEngine that the bootstrapper application calls.
// It keeps the variables, and runs Detect, Plan and Apply in order on one engine thread,
// calling the application back as Burn does. It installs nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class BurnEngine : MarshalByRefObject, IBootstrapperEngine
    {
        public const int S_OK = 0;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_MOREDATA = unchecked((int)0x800700EA);
        public const int E_NOTFOUND = unchecked((int)0x80070490);
        public const int E_USEREXIT = unchecked((int)0x80070642);

        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();
        private readonly BlockingCollection<KeyValuePair<string, Action>> _queue = new BlockingCollection<KeyValuePair<string, Action>>();
        private readonly List<KeyValuePair<string, ActionState>> _plan = new List<KeyValuePair<string, ActionState>>();
        private bool _quit;
        private ApplyRestart _restart;

        /// <summary>
        /// The bundle's packages by id, in order, with their detected state.
        /// </summary>
        public List<KeyValuePair<string, PackageState>> Packages { get; } = new List<KeyValuePair<string, PackageState>>();

        /// <summary>
        /// The packages whose execution fails, with the Windows Installer error code each reports.
        /// </summary>
        public Dictionary<string, int> FailingPackages { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Ids of the packages whose execution asks for a restart.
        /// </summary>
        public HashSet<string> RestartingPackages { get; } = new HashSet<string>();

        /// <summary>
        /// Set when the application answers an apply with Result.Restart: Burn restarts the
        /// machine once it has quit.
        /// </summary>
        public bool RestartAfterQuit { get; private set; }

        public IBootstrapperApplication Application { get; set; }

        public int ExitCode { get; private set; }

        /// <summary>
        /// The names of the operations asked for and not yet done.
        /// </summary>
        public string[] Queued => _queue.Select(operation => operation.Key).ToArray();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Does the operations in order until Quit, and returns the exit code.
        /// </summary>
        public int RunLoop()
        {
            while (!_quit)
            {
                _queue.Take().Value();
            }
            return ExitCode;
        }

        private void Enqueue(string name, Action operation)
        {
            _queue.Add(new KeyValuePair<string, Action>(name, operation));
        }

        #region Variables

        public string this[string name]
        {
            get { lock (_variables) return _variables.TryGetValue(name, out string value) ? value : null; }
            set { lock (_variables) { if (value == null) _variables.Remove(name); else _variables[name] = value; } }
        }

        public int GetVariableNumeric(string wzVariable, out long pllValue)
        {
            string value = this[wzVariable];
            pllValue = 0;
            if (value == null)
            {
                return E_NOTFOUND;
            }
            return long.TryParse(value, out pllValue) ? S_OK : E_FAIL;
        }

        /// <summary>
        /// Writes the value into the caller's buffer of pcchValue characters; a buffer too small
        /// answers E_MOREDATA with the length the value needs.
        /// </summary>
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue)
        {
            string value = this[wzVariable];
            if (value == null)
            {
                return E_NOTFOUND;
            }
            if (wzValue == IntPtr.Zero || pcchValue <= value.Length)
            {
                pcchValue = value.Length;
                return E_MOREDATA;
            }
            char[] characters = (value + "\0").ToCharArray();
            Marshal.Copy(characters, 0, wzValue, characters.Length);
            pcchValue = value.Length;
            return S_OK;
        }

        public int GetVariableVersion(string wzVariable, out long pqwValue)
        {
            string value = this[wzVariable];
            pqwValue = 0;
            if (value == null)
            {
                return E_NOTFOUND;
            }
            if (!Version.TryParse(value.TrimStart('v'), out Version version))
            {
                return E_FAIL;
            }
            pqwValue = ((long)version.Major << 48) | ((long)Math.Max(version.Minor, 0) << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
            return S_OK;
        }

        public void SetVariableNumeric(string wzVariable, long llValue)
        {
            this[wzVariable] = llValue.ToString();
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            this[wzVariable] = wzValue == IntPtr.Zero ? null : Marshal.PtrToStringUni(wzValue);
        }

        public void SetVariableVersion(string wzVariable, long qwValue)
        {
            this[wzVariable] = string.Format("{0}.{1}.{2}.{3}", (qwValue >> 48) & 0xFFFF, (qwValue >> 32) & 0xFFFF, (qwValue >> 16) & 0xFFFF, qwValue & 0xFFFF);
        }

        #endregion

        public void GetPackageCount(out int pcPackages)
        {
            pcPackages = Packages.Count;
        }

        /// <summary>
        /// This stub writes the message to the console, whereas Burn's engine writes it to the
        /// bundle's log file.
        /// </summary>
        public void Log(LogLevel level, string wzMessage)
        {
            Console.WriteLine("[{0}] {1}", level, wzMessage);
        }

        public void Detect(IntPtr hwndParent)
        {
            Enqueue("Detect", DoDetect);
        }

        public void Plan(LaunchAction action)
        {
            Enqueue("Plan " + action, () => DoPlan(action));
        }

        /// <summary>
        /// This stub returns S_OK without elevating, whereas Burn's engine starts its elevated
        /// process here, which may ask the user for consent.
        /// </summary>
        public int Elevate(IntPtr hwndParent)
        {
            return S_OK;
        }

        public void Apply(IntPtr hwndParent)
        {
            Enqueue("Apply", DoApply);
        }

        public void Quit(int dwExitCode)
        {
            Enqueue("Quit", () =>
            {
                ExitCode = dwExitCode;
                _quit = true;
            });
        }

        #region Operations

        private void DoDetect()
        {
            // Burn passes whether the bundle itself is registered as installed, while this stub
            // passes true when any package is present. Related bundles and MSI features, which
            // Burn also reports during detection, are not reported here.
            Application.OnDetectBegin(Packages.Any(package => package.Value == PackageState.Present), Packages.Count);
            foreach (var package in Packages)
            {
                Application.OnDetectPackageBegin(package.Key);
                Application.OnDetectPackageComplete(package.Key, S_OK, package.Value);
            }
            Application.OnDetectComplete(S_OK);
        }

        private void DoPlan(LaunchAction action)
        {
            _plan.Clear();
            if (Application.OnPlanBegin(Packages.Count) == Result.Cancel)
            {
                Application.OnPlanComplete(E_USEREXIT);
                return;
            }
            foreach (var package in Packages)
            {
                // Every action other than Uninstall requests Present in this stub, whereas Burn's
                // default request depends on the action; for example, Repair requests Repair.
                RequestState requested = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present;
                if (Application.OnPlanPackageBegin(package.Key, ref requested) == Result.Cancel)
                {
                    Application.OnPlanComplete(E_USEREXIT);
                    return;
                }
                ActionState execute = ActionState.None;
                if (requested == RequestState.Present && package.Value != PackageState.Present)
                {
                    execute = ActionState.Install;
                }
                else if ((requested == RequestState.Absent || requested == RequestState.ForceAbsent) && package.Value == PackageState.Present)
                {
                    execute = ActionState.Uninstall;
                }
                if (execute != ActionState.None)
                {
                    _plan.Add(new KeyValuePair<string, ActionState>(package.Key, execute));
                }
                ActionState rollback = execute == ActionState.Install ? ActionState.Uninstall : execute == ActionState.Uninstall ? ActionState.Install : ActionState.None;
                Application.OnPlanPackageComplete(package.Key, S_OK, package.Value, requested, execute, rollback);
            }
            Application.OnPlanComplete(S_OK);
        }

        private void DoApply()
        {
            int status = S_OK;
            _restart = ApplyRestart.None;
            if (Application.OnApplyBegin() == Result.Cancel || Application.OnElevate() == Result.Cancel)
            {
                status = E_USEREXIT;
            }
            if (status == S_OK)
            {
                status = Cache();
            }
            if (status == S_OK)
            {
                status = Execute();
            }
            if (Application.OnApplyComplete(status, _restart) == Result.Restart)
            {
                RestartAfterQuit = true;
            }
        }

        private int Cache()
        {
            int status = S_OK;
            if (Application.OnCacheBegin() == Result.Cancel)
            {
                status = E_USEREXIT;
            }
            // This stub sends one progress callback per package and copies or verifies no payload,
            // whereas Burn acquires, verifies and caches each payload with callbacks of their own.
            foreach (var package in _plan.Where(package => package.Value == ActionState.Install))
            {
                if (status != S_OK)
                {
                    break;
                }
                if (Application.OnCachePackageBegin(package.Key, 1, 0) == Result.Cancel
                    || Application.OnCacheAcquireProgress(package.Key, package.Key, 1, 1, 100) == Result.Cancel)
                {
                    status = E_USEREXIT;
                }
                Application.OnCachePackageComplete(package.Key, status, 0);
            }
            Application.OnCacheComplete(status);
            return status;
        }

        private int Execute()
        {
            int status = S_OK;
            if (Application.OnExecuteBegin(_plan.Count) == Result.Cancel)
            {
                status = E_USEREXIT;
            }
            // Packages run in chain order even on uninstall, where Burn goes in reverse order. A
            // failure here stops the loop without the rollback that Burn runs for packages already
            // done.
            for (int i = 0; i < _plan.Count && status == S_OK; i++)
            {
                string packageId = _plan[i].Key;
                int overall = (i + 1) * 100 / _plan.Count;
                int packageStatus = S_OK;
                ApplyRestart packageRestart = RestartingPackages.Contains(packageId) ? ApplyRestart.RestartRequired : ApplyRestart.None;
                if (Application.OnExecutePackageBegin(packageId, true) == Result.Cancel
                    || Application.OnExecuteProgress(packageId, 100, overall) == Result.Cancel
                    || Application.OnProgress(100, overall) == Result.Cancel)
                {
                    packageStatus = E_USEREXIT;
                }
                else if (FailingPackages.TryGetValue(packageId, out int code))
                {
                    // Burn reports the installer's error before the package completes, and the
                    // error code as an HRESULT.
                    Application.OnError(ErrorType.WindowsInstaller, packageId, code, string.Format("Windows Installer error {0} in {1}.", code, packageId), 0, 0, new string[0], 0);
                    // The answer from the OnError call above is ignored in this stub, whereas in
                    // Burn that answer can ask to retry the package or to ignore the failure.
                    packageStatus = unchecked((int)0x80070000) | (code & 0xFFFF);
                }
                Application.OnExecutePackageComplete(packageId, packageStatus, packageRestart, 0);
                if (packageRestart != ApplyRestart.None)
                {
                    _restart = packageRestart;
                }
                status = packageStatus;
            }
            Application.OnExecuteComplete(status);
            return status;
        }

        #endregion

        #region Not used by this bootstrapper application

        /// <summary>
        /// These methods throw in this stub, whereas Burn's engine formats and escapes strings,
        /// evaluates conditions and handles the other calls below.
        /// </summary>
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            throw new NotSupportedException();
        }

        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut)
        {
            throw new NotSupportedException();
        }

        public void EvaluateCondition(string wzCondition, out bool pf)
        {
            throw new NotSupportedException();
        }

        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult)
        {
            throw new NotSupportedException();
        }

        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult)
        {
            throw new NotSupportedException();
        }

        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash)
        {
            throw new NotSupportedException();
        }

        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath)
        {
            throw new NotSupportedException();
        }

        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This does nothing in the stub, whereas Burn closes the bundle's splash screen if one is
        /// showing.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
