/*
 * Finds, starts and closes processes named inFlow. With blocking enabled, IsInFlowRunning resets
 * WaitHandle and keeps it unsignaled until every process it found has exited, which it tracks
 * through _blockingProcessCount and the Exited handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Renrenex.InFlow.InstallerUI
{
    class ProcessManager
    {
        /// <summary>
        /// Starts signaled, so a wait returns at once until IsInFlowRunning(true) finds a process.
        /// </summary>
        public ManualResetEvent WaitHandle { get; set; } = new ManualResetEvent(true);
        private int _blockingProcessCount;

        public bool IsInFlowRunning(bool enableBlocking)
        {
            var result = false;

            foreach (var item in Process.GetProcessesByName("inFlow"))
            {
                result = true;
                if (enableBlocking)
                {
                    WaitHandle.Reset();
                    Interlocked.Increment(ref _blockingProcessCount);
                    item.EnableRaisingEvents = true;
                    item.Exited += InFlowProcessExited;
                }
            }

            return result;
        }

        private void InFlowProcessExited(object sender, EventArgs e)
        {
            // Only the exit that brings the count to zero sets the handle. Interlocked keeps
            // concurrent Exited events from losing a decrement.
            if (Interlocked.Decrement(ref _blockingProcessCount) == 0) WaitHandle.Set();
        }

        public void StartInFlow()
        {
            string value;
            using (var baseKeyLocalMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            using (var key = baseKeyLocalMachine.OpenSubKey(@"SOFTWARE\inFlow Inventory"))
            {
                // InstallDir from the native registry view comes first. Without the key or value,
                // the Program Files (x86) inFlow Inventory folder is used, and nothing starts if
                // inFlow.exe is absent there.
                value = (key?.GetValue("InstallDir") ?? Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86), "inFlow Inventory")).ToString();
            }
            var inFlowExeFile = Path.Combine(value, "inFlow.exe");

            if (File.Exists(inFlowExeFile))
            {
                Process.Start(inFlowExeFile);
            }
        }

        public void CloseInFlow()
        {
            foreach (var item in Process.GetProcessesByName("inFlow"))
            {
                // Only asks each main window to close; it neither waits nor kills the process.
                item.CloseMainWindow();
            }
        }
    }
}
