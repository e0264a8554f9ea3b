// Stand-in for PDFCreator 1.2.2's setup (PDFCreator-1_2_2_setup.exe) and, under the name unins000.exe, its
// uninstaller, which can't be had here. The setup registers PDFCreator 1.2.2 under the Uninstall key as a real
// setup does; the uninstaller removes PDFCreator's entry.
using System.IO;
using System.Reflection;
using Microsoft.Win32;

class Setup
{
    static void Main()
    {
        // Mono starts it from the installers' Windows path (folder + "\PDFCreator-1_2_2_setup.exe").
        string program = Assembly.GetExecutingAssembly().Location.Replace('\\', '/');
        using (RegistryKey uninstall = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
        {
            if (Path.GetFileName(program).StartsWith("unins"))
            {
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    string displayName;
                    using (RegistryKey product = uninstall.OpenSubKey(name)) displayName = (string)product.GetValue("DisplayName");
                    if (displayName == "PDFCreator") uninstall.DeleteSubKeyTree(name);
                }
                return;
            }
            using (RegistryKey product = uninstall.CreateSubKey("PDFCreator"))
            {
                product.SetValue("DisplayName", "PDFCreator");
                product.SetValue("DisplayVersion", "1.2.2");
                product.SetValue("UninstallString", Path.Combine(Path.GetDirectoryName(program), "unins000.exe"));
            }
        }
    }
}
