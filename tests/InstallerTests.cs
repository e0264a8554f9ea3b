using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// Runs the installers against Mono's registry, putting PDFCreator's entries back as they were.
public class InstallerTests : IDisposable
{
    const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    // An older version for each installer, each under its own key: Mono keeps a key's values in the process that
    // wrote them, and can't write them again once another process removed the key.
    static readonly string[] Older = { "1.0.0", "1.1.0", "1.2.1" };
    readonly string[] _saved;

    public InstallerTests()
    {
        // The Uninstall key has to exist before an entry under it can be read, saved or listed.
        Registry.LocalMachine.CreateSubKey(Uninstall).Close();
        _saved = Entry("PDFCreator");
        // Each test starts with no PDFCreator entry, and Dispose puts back the saved one.
        Remove("PDFCreator");
    }

    public void Dispose()
    {
        Remove("PDFCreator");
        foreach (string version in Older) Remove("PDFCreator " + version);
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
            // Flushing writes the values out so that the installer's processes can read them.
            key.Flush();
        }
    }

    static void Remove(string name)
    {
        // DeleteSubKeyTree throws when the subkey is missing, so only listed entries are removed.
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

    // Nobody is at the terminal: a read waits a minute for an Enter that doesn't come.
    class NobodyAtTheTerminal : TextReader
    {
        public override int Read()
        {
            Thread.Sleep(60000);
            return -1;
        }
    }

    [Fact]
    public void Installing_ppt2pdf_without_PDFCreator_runs_its_setup()
    {
        new ppt2pdf.Installer1().Install(new Hashtable());
        // With no entry, setup installs 1.2.2 and lists this folder's uninstaller.
        Assert.Equal(new[] { "1.2.2", Uninstaller }, Entry("PDFCreator"));
    }

    [Fact]
    public void Installing_keeps_PDFCreator_1_2_2_and_replaces_an_older_version()
    {
        Register("PDFCreator", "1.2.2", "kept");
        new xls2pdf.Installer1().Install(new Hashtable());
        Assert.Equal(new[] { "1.2.2", "kept" }, Entry("PDFCreator"));

        TextReader input = Console.In;
        // Any wait for Enter now blocks for 60 s, past the 30 s the check below allows.
        Console.SetIn(new NobodyAtTheTerminal());
        try
        {
            Installer[] installers = { new doc2pdf.Installer1(), new xls2pdf.Installer1(), new ppt2pdf.Installer1() };
            for (int i = 0; i < installers.Length; i++)
            {
                Installer installer = installers[i];
                Remove("PDFCreator");
                // The older version points to this folder's uninstaller, so the installer has to
                // run it, and it has to remove this key.
                Register("PDFCreator " + Older[i], Older[i], Uninstaller);
                DateTime started = DateTime.Now;
                installer.Install(new Hashtable());
                // The uninstaller has ended before the setup runs, with no one to press Enter.
                Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(30), installer + " waited for the console");
                Assert.False(Listed("PDFCreator " + Older[i]));
                Assert.Equal(new[] { "1.2.2", Uninstaller }, Entry("PDFCreator"));
            }
        }
        finally { Console.SetIn(input); }
    }
}
