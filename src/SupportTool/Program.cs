/*
 * Decides, from two per-user registry flags, whether to show a one-time welcome dialog and whether
 * crash uploads are allowed. It then reads command-line switches for a download address and an
 * application folder, loads settings, and asks the user whether to play. If they agree, it
 * launches the configured executable with all of its own arguments forwarded. When that process
 * exits with a nonzero code and uploads are allowed, an upload form is offered. The four registry
 * helpers share one base key under the current user.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace SupportTool
{
    static class Program
    {

        /// <summary>
        /// Reads a value from a child of the base key. The default is returned when that child key
        /// does not exist, and GetValue also returns it when the value name is absent.
        /// </summary>
        public static string ReadSubRegValue(string subKey, string key, string defaultString)
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Selnotra Studios\\Beta Uploader\\" + subKey);
            if (regkey != null)
            {
                return (string)regkey.GetValue(key, defaultString);
            }

            return defaultString;
        }

        /// <summary>
        /// Same lookup as ReadSubRegValue, but on the base key itself.
        /// </summary>
        public static string ReadRegValue(string key, string defaultString)
        {
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Selnotra Studios\\Beta Uploader");
            if (regkey != null)
            {
                return (string)regkey.GetValue(key, defaultString);
            }

            return defaultString;
        }

        public static void WriteSubRegValue(string subKey, string key, string value)
        {
            // Opened writable so that SetValue can succeed; CreateSubKey runs only when the key is
            // missing, and it creates any missing parent keys.
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Selnotra Studios\\Beta Uploader\\" + subKey, true);
            if (regkey == null)
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\Selnotra Studios\\Beta Uploader\\" + subKey);
            }

            regkey.SetValue(key, value);
        }

        public static void WriteRegValue(string key, string value)
        {
            // Same open-or-create pattern as WriteSubRegValue, applied to the base key.
            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\Selnotra Studios\\Beta Uploader", true);
            if(regkey == null)
            {
                regkey = Registry.CurrentUser.CreateSubKey("Software\\Selnotra Studios\\Beta Uploader");
            }

            regkey.SetValue(key, value);
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool ShowWelcome = false;

            // The match ignores case and surrounding spaces, so " YES " counts; any other value,
            // or a missing one, leaves ShowWelcome false and the welcome dialog is shown.
            string welcomeAccepted = ReadRegValue("BetaAccepted", "no");
            if (welcomeAccepted.ToLower().Trim() == "yes")
            {
                ShowWelcome = true;
            }

            bool AllowUpload = true;
            // Uploads stay allowed unless the stored value is exactly "no" after lowering and
            // trimming.
            string allowUpload = ReadRegValue("BetaUploadAllowed", "yes");
            if (allowUpload.ToLower().Trim() == "no")
            {
                AllowUpload = false;
            }

            if (!ShowWelcome)
            {
                WelcomeForm welcomeForm = new WelcomeForm();
                DialogResult welcomeResult = welcomeForm.ShowDialog();
                // Cancelling or closing the dialog in any other way stores "no", so uploads stay
                // off on later runs as well.
                if (welcomeResult != DialogResult.OK)
                {
                    // very solid proof that they do not want to upload :)
                    AllowUpload = false;
                    WriteRegValue("BetaUploadAllowed", "no");
                }

                ShowWelcome = true; // not needed anymore
                // Written whatever the dialog result was, so the welcome appears only on the first
                // run.
                WriteRegValue("BetaAccepted", "yes");
            }


            if (ShowWelcome)
            {
                string downloadURL = null;
                string newApplicationPath = null;
                foreach (string argument in arguments)
                {
                    if (argument.ToLower() == "/testurl")
                    {
                        downloadURL = SupportTool.Properties.Settings.Default.DownloadTestURL;
                    }

                    if (argument.ToLower().StartsWith("/url=http://"))
                    {
                        downloadURL = argument.Substring("/url=".Length);
                    }

                    if (argument.ToLower() == "/testpath")
                    {
                        newApplicationPath = SupportTool.Properties.Settings.Default.ApplicationTestPath;
                    }

                    if (argument.ToLower().StartsWith("/path="))
                    {
                        newApplicationPath = argument.Substring("/path=".Length);
                    }
                }

                // Use ProcessStartInfo class
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Every argument is forwarded, including the switches parsed above, each with a
                // leading space.
                foreach (string argument in arguments)
                {
                    startInfo.Arguments += " " + argument;
                }

                startInfo.Arguments += " /frontloader c013c83a-2a67-4fca-9690-50e8d93f1a02";

                startInfo.FileName = SupportTool.Properties.Settings.Default.Application;
                startInfo.WorkingDirectory = ""; // Set your output directory here.
                if (newApplicationPath != null)
                {
                    if (Directory.Exists(newApplicationPath))
                    {
                        startInfo.WorkingDirectory = newApplicationPath;
                    }
                }

                // Reached when no path was given or the given folder does not exist; the
                // launcher's own folder is used instead.
                if (startInfo.WorkingDirectory == "")
                {
                    startInfo.WorkingDirectory = Application.StartupPath;
                }

                XmlSettings settings = new XmlSettings();
                // If the settings fail to load, the program ends without launching anything.
                if (settings.Load(downloadURL) == false)
                {
                    return;
                }

                // When the executable is not in the chosen working directory, nothing is shown and
                // the program simply ends.
                if (File.Exists(startInfo.WorkingDirectory + "\\" + SupportTool.Properties.Settings.Default.Application))
                {
                    PlayForm playForm = new PlayForm(settings);
                    DialogResult playResult = playForm.ShowDialog();

                    if (playResult == DialogResult.OK)
                    {
                        // Blocks until the launched process exits, so its exit code can decide
                        // whether to offer an upload.
                        using (Process exeProcess = Process.Start(startInfo))
                        {
                            exeProcess.WaitForExit();
                            int exitCode = exeProcess.ExitCode;
                            if (AllowUpload && exitCode != 0)
                            {
                                UploadForm form = new UploadForm(ref settings);
                                // The form is run only when ShouldUpload, given the download
                                // address, returns true.
                                if (form.ShouldUpload(downloadURL))
                                {
                                    Application.Run(form);
                                }
                            }
                        }
                    }
                    else if (playResult == DialogResult.Abort)
                    {
                        // Abort from the play dialog opens the bug report address through the
                        // shell instead of launching the application.
                        Process.Start(settings.bugReportUrl);
                    }
                }
            }

        }
    }
}
