/*
 * Runs as an installer step that makes sure the PDF printer package is present before the tool is
 * used. Install walks softwareList and applies a check for each name. The registry Uninstall
 * entries are searched for an exact display name, and an entry with a version other than the
 * expected one is uninstalled first. The bundled setup program next to the assembly is then run
 * when needed. installSoftware maps a name to its setup file and runs it hidden, waiting for it to
 * finish. searchProducts reports whether any installed product's display name starts with a given
 * text, reading one of two registry roots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;//registry using
using System.IO;

namespace doc2pdf
{
    [RunInstaller(true)]
    public partial class Installer1 : System.Configuration.Install.Installer
    {

        /// <summary>
        /// These names drive the switch in Install. An entry must match a case label exactly, or it
        /// falls to the default case and nothing is installed for it.
        /// </summary>
        private static string[] softwareList = new string[] {
            "PDFCreator"};

        public Installer1()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            // The base step runs before any external program, so an exception there stops the
            // install before anything is uninstalled or started.
            base.Install(stateSaver);

            for (int i = 0; i < softwareList.Length; i++)
            {
                switch (softwareList[i])
                {
                    case "DynaComware":
                        {
                            //搜尋電腦內是否已安裝 
                            Boolean isDynaDocReaderInstalled = false;

                            // This is a prefix match on the Uninstall key, which false selects.
                            // The setup runs only when no display name starts with the text.
                            isDynaDocReaderInstalled = searchProducts("DynaDoc Free Reader", false);

                            if (!isDynaDocReaderInstalled)
                            {
                                installSoftware(softwareList[i]);
                            }
                            break;
                        }
                    case "PDFCreator"://PDFCreator
                        {


                            RegistryKey local = Registry.LocalMachine;
                            RegistryKey sfwRoot = local.OpenSubKey("SOFTWARE");
                            RegistryKey msRoot = sfwRoot.OpenSubKey("Microsoft");
                            RegistryKey winRoot = msRoot.OpenSubKey("Windows");
                            RegistryKey curVersion = winRoot.OpenSubKey("CurrentVersion");
                            RegistryKey uninstall = curVersion.OpenSubKey("Uninstall");
                            // Each subkey of the machine-wide Uninstall key describes one
                            // installed product. Its DisplayName, DisplayVersion and
                            // UninstallString values are read below.
                            string[] ss = uninstall.GetSubKeyNames();

                            string uninstallMessage = "";
                            string searchName = "PDFCreator";

                            Boolean checkPass = false;//check version pass

                            foreach (string s in ss)
                            {
                                
                                RegistryKey sfwDev = uninstall.OpenSubKey(s);
                                if (sfwDev.GetValue("DisplayName") != null)
                                {
                                    if (sfwDev.GetValue("DisplayName").ToString() == searchName)
                                    {
                                        // Any version string other than the literal counts as
                                        // outdated. For an entry showing 1.1.0, its uninstall
                                        // command runs and is waited on, then the bundled setup
                                        // runs. Errors from the uninstaller are ignored, so the
                                        // setup still runs.
                                        if (sfwDev.GetValue("DisplayVersion").ToString() != "1.2.2")
                                        {
                                            //將舊版的解除安裝
                                            try
                                            {
                                                string uninstallCommand = sfwDev.GetValue("UninstallString").ToString();

                                                Console.WriteLine(uninstallMessage);

                                                System.Diagnostics.Process deapp = new System.Diagnostics.Process();
                                                deapp.StartInfo.FileName = uninstallCommand;
                                                deapp.StartInfo.UseShellExecute = false;   //是否使用作業系統的Shell啟動
                                                deapp.Start();
                                                deapp.WaitForExit();
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            installSoftware(softwareList[i]);
                                            checkPass = true;
                                        }
                                        else if (sfwDev.GetValue("DisplayVersion").ToString() == "1.2.2")
                                        {
                                            checkPass = true;
                                        }

                                        // Only the first entry whose name matches exactly is
                                        // examined; later entries with the same name are skipped.
                                        break;
                                    }
                                }
                            }

                            // No entry matched by name, so the bundled setup is run as a fresh
                            // install.
                            if (!checkPass)
                            {
                                installSoftware(softwareList[i]);
                            }
                            
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }
        }

        //interanl function
        static void installSoftware(string softWare)
        {
            // Setup programs are expected in the same directory as the installer assembly; the
            // switch appends the file name for the requested product.
            string sourceDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            switch (softWare)
            {
                case "DynaComware":
                    {

                        sourceDir = sourceDir + @"\DynaDoc Free Reader TW_20060524.exe";
                        break;
                    }
                case "PDFCreator":
                    {
                        sourceDir = sourceDir + @"\PDFCreator-1_2_2_setup.exe";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            System.Diagnostics.Process app = new System.Diagnostics.Process();
            app.StartInfo.FileName = sourceDir;
            app.StartInfo.UseShellExecute = false;   //是否使用作業系統的Shell啟動
            // The streams are redirected and no window is created, so the setup runs without a
            // console. Only the error stream is read asynchronously while waiting.
            app.StartInfo.RedirectStandardInput = true;
            app.StartInfo.RedirectStandardOutput = true;
            app.StartInfo.RedirectStandardError = true;
            app.StartInfo.CreateNoWindow = true;

            // Start and wait failures are swallowed, so Install continues without knowing whether
            // the setup ran.
            try
            {
                app.Start();
                app.BeginErrorReadLine();
                app.WaitForExit();
                app.Close();
                app.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// When seatchType is true, the method reads Windows Installer per-product data under the
        /// local system account's Products key, where each product's name sits in an
        /// InstallProperties subkey. When it is false, the method reads the Uninstall key directly.
        /// </summary>
        private static Boolean searchProducts(string ApplicationName, Boolean seatchType)
        {
            RegistryKey sfwDev;

            if (seatchType)//seatchType for Microsoft command,true Microsoft,false otherwise
            {
                RegistryKey local = Registry.LocalMachine;
                RegistryKey sfwRoot = local.OpenSubKey("SOFTWARE");
                RegistryKey msRoot = sfwRoot.OpenSubKey("Microsoft");
                RegistryKey winRoot = msRoot.OpenSubKey("Windows");
                RegistryKey curVersion = winRoot.OpenSubKey("CurrentVersion");
                RegistryKey installer = curVersion.OpenSubKey("Installer");
                RegistryKey UserData = installer.OpenSubKey("UserData");
                RegistryKey s51 = UserData.OpenSubKey("S-1-5-18");
                sfwDev = s51.OpenSubKey("Products");
            }
            else
            {
                RegistryKey local = Registry.LocalMachine;
                RegistryKey sfwRoot = local.OpenSubKey("SOFTWARE");
                RegistryKey msRoot = sfwRoot.OpenSubKey("Microsoft");
                RegistryKey winRoot = msRoot.OpenSubKey("Windows");
                RegistryKey curVersion = winRoot.OpenSubKey("CurrentVersion");
                sfwDev = curVersion.OpenSubKey("Uninstall");
            }


            //列出HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall中所有的子鍵
            string[] ss = sfwDev.GetSubKeyNames();

            Boolean isInstalled = false;

            for (int i = 0; i < ss.Length; i++)
            {
                // Each key is tried on its own. A missing subkey or value throws, the exception is
                // ignored, and the scan moves on to the next key.
                try
                {
                    RegistryKey reg;

                    if (seatchType)
                    {
                        reg = sfwDev.OpenSubKey(ss[i]).OpenSubKey("InstallProperties");
                    }
                    else
                    {
                        reg = sfwDev.OpenSubKey(ss[i]);
                    }

                    if ((reg.GetValue("DisplayName")) != null)
                    {
                        if (reg.GetValue("DisplayName").ToString().StartsWith(ApplicationName))
                        {
                            isInstalled = true;
                            // Setting the index to the length ends the loop after the first prefix
                            // match. For example, a display name of "Reader 2.0" matches the text
                            // "Reader".
                            i = ss.Length;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return isInstalled;
        }
    }
}
