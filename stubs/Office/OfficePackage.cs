// Part of the Office stand-ins: reads the parts of an Office Open XML package (.docx, .xlsx, .pptx).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace NetOffice
{
    // Office's collections count from 1.
    public class OneBasedList<T> : List<T>
    {
        public new T this[int index] { get { return base[index - 1]; } }
    }

    internal class OfficePackage
    {
        public static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        readonly ZipArchive _zip;

        // Office reads the file itself: a missing file throws, and the file isn't held open.
        public OfficePackage(string fileName)
        {
            _zip = new ZipArchive(new MemoryStream(File.ReadAllBytes(fileName)));
        }

        public XDocument Part(string name)
        {
            ZipArchiveEntry entry = _zip.GetEntry(name);
            if (entry == null) return null;
            using (Stream s = entry.Open()) return XDocument.Load(s);
        }

        // The targets of a part's relationships by id, as part names.
        public Dictionary<string, string> Relationships(string part)
        {
            string dir = Path.GetDirectoryName(part).Replace('\\', '/');
            XDocument rels = Part(dir + "/_rels/" + Path.GetFileName(part) + ".rels");
            if (rels == null) return new Dictionary<string, string>();
            return rels.Root.Elements().ToDictionary(e => (string)e.Attribute("Id"), e => resolve(dir, (string)e.Attribute("Target")));
        }

        static string resolve(string dir, string target)
        {
            if (target.StartsWith("/")) return target.Substring(1);
            var parts = new List<string>(dir.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            foreach (string p in target.Split('/'))
            {
                if (p == "..") parts.RemoveAt(parts.Count - 1);
                else parts.Add(p);
            }
            return string.Join("/", parts);
        }
    }
}
