using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// Runs the installers against Mono's registry, putting PDFCreator's entries back as they were.
public class InstallerTests : IDisposable
{
    const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    readonly string[] _saved;

    public InstallerTests()
    {
        Registry.LocalMachine.CreateSubKey(Uninstall).Close();
        _saved = Entry("PDFCreator");
        Remove("PDFCreator");
    }

    public void Dispose()
    {
        Remove("PDFCreator");
        Remove("PDFCreator 1.0.0");
        if (_saved != null) Register("PDFCreator", _saved[0], _saved[1]);
    }

    static string[] Entry(string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall + @"\" + name))
            return key == null ? null : new[] { (string)key.GetValue("DisplayVersion"), (string)key.GetValue("UninstallString") };
    }

    static void Register(string name, string version, string uninstallString)
    {
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Uninstall + @"\" + name))
        {
            key.SetValue("DisplayName", "PDFCreator");
            key.SetValue("DisplayVersion", version);
            key.SetValue("UninstallString", uninstallString);
            key.Flush();
        }
    }

    static void Remove(string name)
    {
        if (Listed(name))
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall, true)) key.DeleteSubKeyTree(name);
    }

    static string Uninstaller { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unins000.exe"); } }

    // Whether the Uninstall key lists an entry. Mono keeps the values of a key that this process holds open,
    // as the installer does, even after another process removed it; the list is read anew.
    static bool Listed(string name)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Uninstall))
            return key.GetSubKeyNames().Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    // The person at the terminal presses Enter once the uninstaller has finished.
    class EnterAfterUninstall : TextReader
    {
        public override int Read()
        {
            for (int i = 0; i < 300 && Listed("PDFCreator 1.0.0"); i++) Thread.Sleep(100);
            return '\n';
        }
    }

    [Fact]
    public void Installing_ppt2pdf_without_PDFCreator_runs_its_setup()
    {
        new ppt2pdf.Installer1().Install(new Hashtable());
        Assert.Equal(new[] { "1.2.2", Uninstaller }, Entry("PDFCreator"));
    }

    [Fact]
    public void Installing_keeps_PDFCreator_1_2_2_and_replaces_an_older_version()
    {
        Register("PDFCreator", "1.2.2", "kept");
        new xls2pdf.Installer1().Install(new Hashtable());
        Assert.Equal(new[] { "1.2.2", "kept" }, Entry("PDFCreator"));

        Remove("PDFCreator");
        Register("PDFCreator 1.0.0", "1.0.0", Uninstaller);
        TextReader input = Console.In;
        Console.SetIn(new EnterAfterUninstall());
        try { new doc2pdf.Installer1().Install(new Hashtable()); }
        finally { Console.SetIn(input); }
        Assert.False(Listed("PDFCreator 1.0.0"));
        Assert.Equal(new[] { "1.2.2", Uninstaller }, Entry("PDFCreator"));
    }
}
