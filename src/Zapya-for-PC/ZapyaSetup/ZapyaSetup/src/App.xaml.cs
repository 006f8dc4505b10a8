/*
 * Registers and starts the ZapyaService Windows service from the folder holding this executable
 * when the WPF application starts, then exits. App_Startup sets localPath from the running
 * module's path. It uninstalls any existing service named ZapyaService through InstallUtil and
 * then installs it again. It then sets the ServicesPipeTimeout registry value and starts the
 * service if it is not running. RunInstallUtil needs localPath to be set first, and every failure
 * is logged through Logger before the application shuts down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows;

namespace ZsSetup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class ZsSetupApp : System.Windows.Application
    {
        /// <summary>
        /// Folder of the running executable with no trailing backslash, set in App_Startup and used
        /// to locate both InstallUtil and ZapyaService.exe.
        /// </summary>
        private string localPath;

        public ZsSetupApp()
        {
            // All install work runs from the Startup event.
            this.Startup += new System.Windows.StartupEventHandler(App_Startup);
        }

        #region

        /// <summary>
        /// Runs InstallUtil from localPath with the given arguments, hidden and with standard
        /// output redirected. It waits for the process to exit, logs the whole output as Info, and
        /// returns true only when the exit code is 0; it returns false if Process.Start yields no
        /// process.
        /// </summary>
        private bool RunInstallUtil(string args)
        {
            bool success = false;
            ProcessStartInfo processStartInfo = new ProcessStartInfo();
            // Quotes the executable path so that a localPath containing spaces stays a single file
            // name.
            processStartInfo.FileName = "\"" + localPath + "\\InstallUtil\"";
            processStartInfo.Arguments = args;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.UseShellExecute = false;
            Process process = Process.Start(processStartInfo);
            if (process != null)
            {
                StreamReader streamReader = new StreamReader(process.StandardOutput.BaseStream, System.Text.Encoding.Default);
                process.WaitForExit();
                int exitCode = process.ExitCode;
                string strOutput = streamReader.ReadToEnd();
                streamReader.Close();
                success = (exitCode == 0);
                Logger.Instance.Info(strOutput);
            }
            return success;
        }

        /// <summary>
        /// Creates a DWORD value under HKLM\SYSTEM\CurrentControlSet\Control unless a value with
        /// that name already exists, in which case it returns true and leaves the existing value as
        /// it is. If the write fails it logs the message and returns false; writing under HKLM
        /// needs administrative rights.
        /// </summary>
        public static bool AddRegistryKey(string keyName, string keyValue)
        {
            Microsoft.Win32.RegistryKey controlSetKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control", true);
            if (controlSetKey == null)
            {
                controlSetKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Control");
            }

            var keyNames = controlSetKey.GetValueNames();

            foreach (var key in keyNames)
            {
                if (key == keyName)
                    return true;
            }

            try
            {
                controlSetKey.SetValue(keyName, keyValue, Microsoft.Win32.RegistryValueKind.DWord);
                controlSetKey.Close();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message);
                return false;
            }

            return true;
        }

        #endregion

        public void App_Startup(object sender, StartupEventArgs e)
        {
            // For example, C:\Apps\Zapya\ZsSetup.exe gives localPath C:\Apps\Zapya.
            string curProcessPath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            curProcessPath.Replace("\"", "");
            int separatorIndex = curProcessPath.LastIndexOf("\\");
            localPath = curProcessPath.Substring(0, separatorIndex);
            Logger.Instance.Info(localPath);
            try
            {
                bool isServiceInstalled = false;
                ServiceController[] services = ServiceController.GetServices();

                foreach (var service in services)
                {
                    if (service.ServiceName == "ZapyaService")
                    {
                        isServiceInstalled = true;
                        break;
                    }
                }

                // Removes the existing registration so that the install call below registers the
                // service afresh.
                if (isServiceInstalled)
                {
                    RunInstallUtil(" -u /LogFile= \"" + localPath + "\\ZapyaService.exe\"");
                    Logger.Instance.Info("old ZapyaService uninstalled");
                }
                RunInstallUtil("  /LogFile= \"" + localPath + "\\ZapyaService.exe\"");
                Logger.Instance.Info("ZapyaService installed");

                // ServicesPipeTimeout is in milliseconds, so 60000 lets the service control
                // manager wait 60 seconds for a service to start.
                AddRegistryKey("ServicesPipeTimeout", "60000");

                // Exceptions from reading Status or calling Start fall through to the catch below
                // and are only logged.
                ServiceController sc = new ServiceController("ZapyaService");
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                }

                Logger.Instance.Info("ZapyaService started");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex.Message);
            }

            // Runs whether the install succeeded or failed, so the outcome is only recorded in the
            // log.
            this.Shutdown();
        }
    }
}
