// Stand-in for Microsoft Word through its interop assembly (Microsoft.Office.Interop.Word), which can't be
// had here. It reads a .docx itself (page size, floating shapes), keeps Word's owner file ~$… beside an open
// document, Save writes moved shapes back, and PrintOut sends a page to the active printer.
// A legacy .doc opens as a page of the default size with no shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Xml.Linq;
using NetOffice;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        string _activePrinter;

        public Application()
        {
            Documents = new Documents(this);
        }

        public string ActivePrinter
        {
            get { return _activePrinter ?? PrintSystem.DefaultPrinter; }
            set { _activePrinter = value; }
        }
        public bool Visible { get; set; }
        public Documents Documents { get; }

        /// <summary>
        /// SaveChanges is ignored and documents close unsaved, where Word saves or prompts as
        /// SaveChanges asks.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (_Document document in Documents.ToList()) document.close();
        }
    }

    public class ApplicationClass : Application { }

    public class Documents : List<_Document>
    {
        readonly Application _application;

        internal Documents(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Only FileName is used; ReadOnly, Visible, the passwords and the rest are ignored, where
        /// Word honours them.
        /// </summary>
        public _Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible,
            ref object OpenAndRepair, ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            var document = new _Document(_application, (string)FileName);
            Add(document);
            return document;
        }
    }

    public class _Document
    {
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal static readonly XNamespace Wp = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        readonly Application _application;
        readonly string _fileName, _ownerFile;
        readonly XDocument _xml;

        internal _Document(Application application, string fileName)
        {
            _application = application;
            _fileName = fileName;
            if (Path.GetExtension(fileName).ToLower() == ".docx")
            {
                _xml = new OfficePackage(fileName).Part("word/document.xml");
                XElement size = _xml.Descendants(W + "pgSz").FirstOrDefault();
                if (size != null)
                {
                    PageSetup.PageWidth = (int)size.Attribute(W + "w") / 20f;
                    PageSetup.PageHeight = (int)size.Attribute(W + "h") / 20f;
                }
                foreach (XElement anchor in _xml.Descendants(Wp + "anchor"))
                    Shapes.Add(new Shape(anchor));
            }
            else if (!File.Exists(fileName))
                throw new FileNotFoundException("Word cannot find " + fileName, fileName);
            _ownerFile = Path.Combine(Path.GetDirectoryName(fileName), "~$" + Path.GetFileName(fileName));
            File.WriteAllText(_ownerFile, Environment.UserName);
            // Word runs inside this program here, so it ends with it.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(_ownerFile);
        }

        public PageSetup PageSetup { get; } = new PageSetup();
        /// <summary>
        /// Zero-based here, while Word's Shapes collection counts from 1.
        /// </summary>
        public List<Shape> Shapes { get; } = new List<Shape>();

        public void Save()
        {
            if (_xml == null) return;
            foreach (Shape shape in Shapes) shape.write();
            using (ZipArchive zip = new ZipArchive(File.Open(_fileName, FileMode.Open), ZipArchiveMode.Update))
            {
                zip.GetEntry("word/document.xml").Delete();
                using (Stream s = zip.CreateEntry("word/document.xml").Open()) _xml.Save(s);
            }
        }

        /// <summary>
        /// No argument is used: the whole document goes to ActivePrinter as one page, where Word
        /// honours Range, Copies, PrintToFile and the rest.
        /// </summary>
        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From,
            ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile,
            ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn,
            ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight)
        {
            var page = new PrintPage { Width = PageSetup.PageWidth, Height = PageSetup.PageHeight };
            page.Lines.Add(Path.GetFileName(_fileName));
            page.Lines.AddRange(Shapes.Select((s, i) => "shape " + (i + 1) + ": left " + s.Left + ", top " + s.Top));
            PrintSystem.Print(_application.ActivePrinter, new List<PrintPage> { page });
        }

        internal void close()
        {
            File.Delete(_ownerFile);
            _application.Documents.Remove(this);
        }
    }

    public class PageSetup
    {
        public float PageWidth { get; set; } = 595;
        public float PageHeight { get; set; } = 842;
    }

    // A floating shape (wp:anchor): its position from the page's edges and its extent, in points.
    public class Shape
    {
        static readonly XNamespace Wp = _Document.Wp;
        readonly XElement _anchor;

        internal Shape(XElement anchor)
        {
            _anchor = anchor;
            Left = (long?)anchor.Element(Wp + "positionH")?.Element(Wp + "posOffset") / 12700f ?? 0;
            Top = (long?)anchor.Element(Wp + "positionV")?.Element(Wp + "posOffset") / 12700f ?? 0;
            Width = (long)anchor.Element(Wp + "extent").Attribute("cx") / 12700f;
            Height = (long)anchor.Element(Wp + "extent").Attribute("cy") / 12700f;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        /// <summary>
        /// Only the position is written back, so a changed Width or Height is lost on Save, unlike
        /// Word, where setting them resizes the shape.
        /// </summary>
        internal void write()
        {
            _anchor.Element(Wp + "positionH")?.SetElementValue(Wp + "posOffset", (long)(Left * 12700));
            _anchor.Element(Wp + "positionV")?.SetElementValue(Wp + "posOffset", (long)(Top * 12700));
        }
    }
}
