/*
 * A custom setup action that the installer framework runs because of RunInstaller(true). After the
 * base install, Install walks softwareList and handles each name through a switch. For a listed
 * package it scans the machine-wide Uninstall registry entries for an exact DisplayName match. An
 * entry at a version other than "1.2.2" is removed with its UninstallString and then reinstalled;
 * an entry at "1.2.2" is left alone; no entry at all leads to a fresh install. installSoftware
 * runs a setup executable that sits beside this assembly, and searchProducts is a registry lookup
 * that matches on a DisplayName prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Reflection;
using System.Security.Principal;

namespace xls2pdf
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {

        /// <summary>
        /// Each entry must equal a case label in both Install and installSoftware; a name matching
        /// neither falls to default and does nothing.
        /// </summary>
        static string[] softwareList = { "PDFCreator" };
        public Installer1()
        {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            for (int i = 0; i < softwareList.Length; i++)
            {
                switch (softwareList[i])
                {
                    case "DynaComware":
                        bool chkDyna = false;
                        chkDyna = searchProducts("DynaDoc Free Reader", false);
                        if (!chkDyna) installSoftware(softwareList[i]);
                        break;
                    case "PDFCreator":
                        // The keys are opened without the writable flag, which is enough to list
                        // subkeys and read values.
                        RegistryKey uninstallKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");
                        string[] softwareKeyNames = uninstallKey.GetSubKeyNames();
                        // Becomes true once a matching entry has been handled, whether it was
                        // replaced or already at "1.2.2", so the fallback install after the loop
                        // is skipped.
                        bool noUpdate = false;
                        string uninstallMessage = "";
                        string softName = "PDFCreator";
                        for (int i1 = 0; i1 < softwareKeyNames.Length; i1++)
                        {
                            RegistryKey softwareKey = uninstallKey.OpenSubKey(softwareKeyNames[i1]);
                            if (softwareKey.GetValue("DisplayName") != null)
                            {
                                // This is an exact comparison, unlike the prefix match in
                                // searchProducts, so a DisplayName with extra text after the name
                                // is not treated as a match here.
                                if (softwareKey.GetValue("DisplayName").ToString() == softName)
                                {
                                    // For example, DisplayVersion "1.0" leads to uninstall then
                                    // install, while "1.2.2" only sets noUpdate.
                                    if (softwareKey.GetValue("DisplayVersion").ToString() != "1.2.2")
                                    {
                                        try
                                        {
                                            string uninstallCmd = softwareKey.GetValue("UninstallString").ToString();
                                            Console.WriteLine(uninstallMessage);
                                            Process process = new Process();
                                            // The whole UninstallString becomes the file to start,
                                            // and with UseShellExecute false it is launched
                                            // directly rather than through the shell.
                                            process.StartInfo.FileName = uninstallCmd;
                                            process.StartInfo.UseShellExecute = false;
                                        
                                       
                                            process.Start();//解除不同版本的PDFCreator,哪裡知道Process.Start()可不用等待即向解除程式送出指令接續執行。結果以下指令被執行後，解除安裝的程式尚未執行就直接跳出。造成安裝錯誤。
                           
                                            // This blocks until the uninstaller exits, so the
                                            // reinstall below does not start while the old copy is
                                            // still being removed.
                                            process.WaitForExit();

                                        }
                                        catch (Exception)
                                        { }
                                        // This sits outside the try, so the install still runs if
                                        // reading or launching the uninstaller threw.
                                        installSoftware(softwareList[i]);
                                        noUpdate = true;
                                    }
                                    else if (softwareKey.GetValue("DisplayVersion").ToString() == "1.2.2") noUpdate = true;
                                    // The scan stops at the first entry whose DisplayName matches,
                                    // whatever its version.
                                    break;
                                }
                            }
                        }
                        // Reached with noUpdate false only when no Uninstall entry matched, which
                        // means a fresh install.
                        if (!noUpdate) installSoftware(softwareList[i]);
                        break;
                    default:
                        break;
                }
            }

        }
        /// <summary>
        /// Builds the setup path from the folder of the executing assembly plus a fixed file name.
        /// An unrecognised name leaves just the folder path. The setup is then run hidden, and the
        /// method waits for it to finish.
        /// </summary>
        private static void installSoftware(string softWare)
        {
            string setupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            switch (softWare)
            {
                case "DynaComware":
                    setupPath += "\\DynaDoc Free Reader TW_20060524.exe";
                    break;
                case "PDFCreator":
                    setupPath += "\\PDFCreator-1_2_2_setup.exe";
                    break;

            }

            Process install = new Process();
            install.StartInfo.FileName = setupPath;
            install.StartInfo.UseShellExecute = false;
            // All three streams are redirected and CreateNoWindow is set so no console appears;
            // only standard error is read, asynchronously.
            install.StartInfo.RedirectStandardInput = true;
            install.StartInfo.RedirectStandardOutput = true;
            install.StartInfo.RedirectStandardError = true;
            install.StartInfo.CreateNoWindow = true;
            // An exception from starting or waiting is caught and discarded, so Install carries on
            // as if the setup had run.
            try
            {
                install.Start();
                install.BeginErrorReadLine();
                install.WaitForExit();
                install.Close();
                install.Dispose();
            }
            catch (Exception)
            { }

        }

       
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// When seatchType is true, each product's InstallProperties subkey under
        /// Installer\UserData is scanned; when false, each Uninstall entry is scanned. It returns
        /// true on the first DisplayName that starts with ApplicationName.
        /// </summary>
        private static bool searchProducts(String ApplicationName, bool seatchType)
        {
            RegistryKey rootKey;
            if (seatchType)
                rootKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Installer").OpenSubKey("UserData").OpenSubKey("S-1-5-18").OpenSubKey("Products");
            else
                rootKey = Registry.LocalMachine.OpenSubKey("SOFTWARE").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("Uninstall");

            string[] softwareKeyNames = rootKey.GetSubKeyNames();
            bool seatchResults = false;
            for (int i = 0; i < softwareKeyNames.Length; i++)
            {
                // Each entry gets its own try, so a subkey lacking InstallProperties, where
                // OpenSubKey returns null, is skipped instead of ending the scan.
                try
                {
                    RegistryKey softwareKey;
                    if (seatchType)
                        softwareKey = rootKey.OpenSubKey(softwareKeyNames[i]).OpenSubKey("InstallProperties");
                    else
                        softwareKey = rootKey.OpenSubKey(softwareKeyNames[i]);

                    if (softwareKey.GetValue("DisplayName") != null)
                    {
                        // This is a prefix test: for example, ApplicationName "Foo" matches
                        // DisplayName "Foo Reader 2".
                        if (softwareKey.GetValue("DisplayName").ToString().StartsWith(ApplicationName))
                        {
                            seatchResults = true;
                            // Setting i to Length makes the loop end after the first match.
                            i = softwareKeyNames.Length;
                        }
                    }
                }
                catch (Exception) { }
            }
            return seatchResults;
        }

        #region Component Designer generated code

        /// <summary>
        /// Created by InitializeComponent and released in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
    }

}
