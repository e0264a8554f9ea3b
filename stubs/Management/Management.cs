// Stand-in for the Windows print system as WMI's Win32_Printer shows it (System.Management), which Mono
// doesn't implement. Its one printer is PDFCreator's; the default is the one SetDefaultPrinter last chose,
// none at first. The Office stand-ins send their print jobs here; a job for another printer is lost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            bool onlyDefault = _query.EndsWith("Where Default = True", StringComparison.OrdinalIgnoreCase);
            return new ManagementObjectCollection(PrintSystem.Printers
                .Where(p => !onlyDefault || p == PrintSystem.DefaultPrinter)
                .Select(p => new ManagementObject(p)).ToList());
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose() { }
    }

    public class ManagementObject
    {
        readonly string _name;

        internal ManagementObject(string name)
        {
            _name = name;
        }

        public object this[string propertyName]
        {
            get { return propertyName == "Name" ? _name : null; }
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (methodName == "SetDefaultPrinter") PrintSystem.DefaultPrinter = _name;
            return 0;
        }
    }

    // A page of a print job: its size in points and the lines of text it carries.
    internal class PrintPage
    {
        public float Width, Height;
        public List<string> Lines = new List<string>();
    }

    internal static class PrintSystem
    {
        public static readonly string[] Printers = { "PDFCreator" };
        public static string DefaultPrinter;
        // Set by PDFCreator while it runs: takes the jobs sent to its printer.
        public static Action<List<PrintPage>> PDFCreatorPort;

        public static void Print(string printerName, List<PrintPage> pages)
        {
            if (printerName == "PDFCreator") PDFCreatorPort?.Invoke(pages);
        }
    }
}
