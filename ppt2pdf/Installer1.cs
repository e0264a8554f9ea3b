/*
 * Makes sure PDFCreator 1.2.2 is on the machine when an installer package runs its Install step.
 * Install walks softwareList in order. For PDFCreator it scans the machine-wide Uninstall registry
 * key for an entry whose DisplayName matches exactly. If that entry's DisplayVersion differs from
 * 1.2.2, it runs the entry's uninstall command and then the bundled setup. If the version matches,
 * it does nothing, and if no entry exists, it runs the bundled setup. installSoftware starts a
 * setup executable found beside this assembly and blocks until it exits, while searchProducts does
 * a prefix match on DisplayName under one of two registry roots.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System;
namespace ppt2pdf
{
    /// <summary>
    /// RunInstaller(true) is what lets installer tooling find this class and call its Install and
    /// Rollback overrides.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;
        #region 要安裝的軟體
        /// <summary>
        /// Entries are handled in array order, and each name has to match a case label in both
        /// Install and installSoftware to do anything.
        /// </summary>
        private static string[] softwareList = new string[] { "PDFCreator"};
       
        #endregion

        public Installer1()
        {

            InitializeComponent();

        }

		public override void Install(IDictionary stateSaver)
        {
			// Base work runs first, before any external setup program is started.
			base.Install(stateSaver);
            
            #region 依序安裝並覺不檢查已安裝的申請核稿作業軟體
            for (int i = 0; i < softwareList.Length; i++)
            {
                // A list entry with no matching case label falls through the switch and is
                // skipped.
                switch (softwareList[i])
                {
                    case "DynaComware":
                        bool isInstalled = false;
                        // Passing false searches the Uninstall key, and the match is a prefix, so
                        // any version whose DisplayName starts with the name counts as installed.
                        isInstalled = searchProducts("DynaDoc Free Reader", false);
                        if (!isInstalled) installSoftware(softwareList[i]);
                        break;
                    case "PDFCreator":
                        //檢查PDFCreator 是否存在(version<>'1.2.2').若存在解除安裝
                        //讀取登錄檔
                        RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");
                        String[] allSoftwareKeyNames = uninstallKey.GetSubKeyNames();
                        // Stays false when no Uninstall entry is named PDFCreator, which triggers
                        // the fresh install after the loop.
                        bool requiredVersionFound = false;
                        string uninstallMessage = "";
                        #region search PDFCreator key in the register table
                        string targetName = "PDFCreator";
                        for (int j = 0; j < allSoftwareKeyNames.Length; j++)
                        {
                            RegistryKey softKey = uninstallKey.OpenSubKey(allSoftwareKeyNames[j]);
                            object softwareName = softKey.GetValue("DisplayName");
                            // Uninstall subkeys without a DisplayName value are passed over.
                            if (softwareName != null)
                            {
                                // Exact comparison, unlike searchProducts, so a DisplayName such
                                // as "PDFCreator 1.0" is not treated as a match.
                                if (softKey.GetValue("DisplayName").ToString() == targetName)
                                {
                                    if (softKey.GetValue("DisplayVersion").ToString() != "1.2.2")
                                    {
                                        try
                                        {
                                            string uninstallCommand = softKey.GetValue("UninstallString").ToString();
                                            Console.WriteLine(uninstallMessage);
                                            Process appUnInsProcess = new Process();
                                            appUnInsProcess.StartInfo.FileName = uninstallCommand;
                                            appUnInsProcess.StartInfo.UseShellExecute = false;
                                            appUnInsProcess.Start();
                                            // Waiting here makes the old version finish
                                            // uninstalling before the bundled setup starts.
                                            appUnInsProcess.WaitForExit();
                                            
                                        }
                                        catch (System.Exception exc)
                                        {
                                            
                                        }
                                        // The catch above falls through, so the bundled setup
                                        // still runs when starting the uninstaller throws.
                                        installSoftware(softwareList[i]);
                                        requiredVersionFound = true;
                                    }
                                    else if (softKey.GetValue("DisplayVersion").ToString() == "1.2.2")
                                    {
                                        requiredVersionFound = true;
                                    }
                                    // Pushing j to the array length ends the scan, so only the
                                    // first PDFCreator entry found is considered.
                                    j = allSoftwareKeyNames.Length;
                                }
                            
                        }
                        }
                        #endregion
                        // Example: if no subkey has DisplayName "PDFCreator", the flag is still
                        // false here and the bundled 1.2.2 setup is run.
                        if (!requiredVersionFound) installSoftware(softwareList[i]);
                        break;

                }
            }
            #endregion
        }
        #region 安裝連結
        private static void installSoftware(string softWare)
        {
            // Setup files are looked up in the directory of the running assembly, so they must be
            // deployed next to it.
            string softLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            switch (softWare)
            {

                case "DynaComware":
                    softLocation = softLocation + "\\DynaDoc Free Reader TW_20060524.exe";
                    break;
                case "PDFCreator":
                    softLocation = softLocation + "\\PDFCreator-1_2_2_setup.exe";
                    break;
                default:
                    break;
            }
            Process appInsProcess = new Process();
            appInsProcess.StartInfo.FileName = softLocation;
            appInsProcess.StartInfo.UseShellExecute = false;
            appInsProcess.StartInfo.RedirectStandardInput = true;
            appInsProcess.StartInfo.RedirectStandardOutput = true;
            appInsProcess.StartInfo.RedirectStandardError = true;
            // The setup runs hidden with its streams redirected, and WaitForExit below keeps
            // Install blocked until the setup process ends.
            appInsProcess.StartInfo.CreateNoWindow = true;
            try
            {
                // An exception from Start, for example when the setup file is absent, is caught so
                // Install carries on with the next entry.
                appInsProcess.Start();
                appInsProcess.BeginErrorReadLine();
                appInsProcess.WaitForExit();
                appInsProcess.Close();
                appInsProcess.Dispose();
            }
            catch (Exception ex)
            {

            }
        }
        #endregion
		
        public override void Rollback(IDictionary savedState)
        {
			base.Rollback(savedState);
		}

        #region 搜尋登錄表DisplayName
        /// <summary>
        /// When seatchType is true, each product's InstallProperties subkey under the LocalSystem
        /// (S-1-5-18) Installer UserData products key is read, and when false, the plain Uninstall
        /// subkeys are read. It returns true for the first DisplayName that starts with
        /// ApplicationName. A subkey that throws while being read, such as one lacking
        /// InstallProperties, is skipped.
        /// </summary>
        private static bool searchProducts(string ApplicationName,bool seatchType)
        {
            RegistryKey rk;
            if (seatchType)
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Installer").OpenSubKey("UserData").OpenSubKey("S-1-5-18").OpenSubKey("Products");
            else
                rk = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");
            String[] productKeyNames = rk.GetSubKeyNames();
            bool isInstalled = false;
            for (int i = 0; i < productKeyNames.Length; i++)
            {
                try
                {
                    RegistryKey Key;
                    if (seatchType)
                        Key = rk.OpenSubKey(productKeyNames[i]).OpenSubKey("InstallProperties");
                    else
                        Key = rk.OpenSubKey(productKeyNames[i]);
                    object obj = Key.GetValue("DisplayName");
                    if (obj != null)
                    {
                        if (Key.GetValue("DisplayName").ToString().StartsWith(ApplicationName))
                        {
                            isInstalled = true;
                            // Setting i past the end stops the scan at the first match.
                            i = productKeyNames.Length;
                        }
                    }
                }
                catch (System.Exception ex)
                {

                }
            }
            return isInstalled;
        }
        #endregion
        
        #region 解構


        protected override void Dispose(bool disposing)
        {
           if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
