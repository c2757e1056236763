/*
 * Runs after setup and does work only when given the arguments aupost, the enabled flag and the
 * auto-install flag. It finds the install folder in the registry and runs the auto-update client
 * there with an uninstall switch. It then writes the chosen flags to the auto-update settings
 * file. Any exception is swallowed, so the process simply exits.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using RentaZo.Common.Application;

namespace RentaZoLiteSetup.PostInstall
{
    static class Program
    {
        static string getInstallPath()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine;
                rk = rk.OpenSubKey(@"SOFTWARE\Bridarix");
                if (rk == null)
                    return null;
                // A missing value gives null. A non-string value makes the cast throw, which is
                // caught and treated like a missing install.
                return (string)rk.GetValue("RentaZoInstallPath40");
            }
            catch (Exception)
            {
                return null;
            }
        }

        static void unregisterAUService(string mmqInstallPath)
        {
            string auClientPath = Path.Combine(mmqInstallPath, "AUClient.exe");
            if (!File.Exists(auClientPath))
                return;

            ProcessStartInfo inf = new ProcessStartInfo(auClientPath, "/PermissionManagerUninstall");
            Process proc = new Process();
            proc.StartInfo = inf;
            proc.Start();
            // Waits at most 60 seconds; if the client is still running, setup goes on and saves
            // the settings anyway.
            proc.WaitForExit(60000);
        }

        static void postWizardPage(string auEnabled, string auAutoInstall)
        {
            string mmqInstallPath = getInstallPath();
            if (mmqInstallPath == null)
                return;//No suitable installation found

            unregisterAUService(mmqInstallPath);

            AutoUpdateSettings stgs = new AutoUpdateSettings();
            stgs.AutoUpdateEnabled = auEnabled == "true" ? true : false;
            // Auto-install is taken only when updates are enabled; otherwise it stays false.
            // UpdateAvailable is always saved as false.
            if (stgs.AutoUpdateEnabled)
                stgs.AutoUpdateAutoInstall = auAutoInstall == "true" ? true : false;
            AutoUpdateSettings.SaveToFile(stgs);
        }

        /* Post-install processing called by the setup binary
         */
        [STAThread]
        static void Main(string[] args)
        {
            // Fewer than three arguments, or a first argument other than aupost, leaves the
            // settings untouched.
            if (args.Length < 3)
                return;
            try
            {
                if (args[0] == "aupost")
                    postWizardPage(args[1], args[2]);
            }
            catch (Exception)
            { 
                /* We deliberately don't do anything. Errors here are too late
                 * to be handled somehow.
                 */
            }
        }
    }
}
