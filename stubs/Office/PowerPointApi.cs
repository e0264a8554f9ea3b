// Stand-in for Microsoft PowerPoint driven through NetOffice (NetOffice.PowerPointApi, NetOffice.OfficeApi),
// which can't be had here. It reads a .pptx itself (its slides and slide size), and PrintOut sends a page
// per slide, carrying the labels added to it, to the default printer. Legacy .ppt isn't read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml.Linq;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoTriState { msoTrue = -1, msoFalse = 0 }
    public enum MsoOrientation { msoOrientationHorizontal = 1, msoOrientationVertical = 2 }
    public enum MsoTextOrientation { msoTextOrientationHorizontal = 1, msoTextOrientationUpward = 2 }
}

namespace NetOffice.PowerPointApi.Enums
{
    public enum PpAlertLevel { ppAlertsNone = 1, ppAlertsAll = 2 }
}

namespace NetOffice.PowerPointApi
{
    public class Application : IDisposable
    {
        public Enums.PpAlertLevel DisplayAlerts { get; set; }
        public Presentations Presentations { get; } = new Presentations();
        public void Activate() { }
        public void Quit() { Presentations.Clear(); }
        public void Dispose() { Quit(); }
    }

    public class Presentations : List<Presentation>
    {
        /// <summary>
        /// readOnly, untitled and withWindow are ignored here, where PowerPoint honours them.
        /// </summary>
        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            var presentation = new Presentation(this, fileName);
            Add(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        readonly Presentations _owner;

        internal Presentation(Presentations owner, string fileName)
        {
            _owner = owner;
            XElement presentation = new OfficePackage(fileName).Part("ppt/presentation.xml").Root;
            XElement size = presentation.Element(P + "sldSz");
            PageSetup.SlideWidth = (long)size.Attribute("cx") / 12700f;
            PageSetup.SlideHeight = (long)size.Attribute("cy") / 12700f;
            // Each slide starts with no shapes, unlike PowerPoint, whose Shapes holds what the
            // file's slide contains.
            foreach (XElement id in presentation.Descendants(P + "sldId")) Slides.Add(new Slide());
        }

        public PageSetup PageSetup { get; } = new PageSetup();
        public PrintOptions PrintOptions { get; } = new PrintOptions();
        public OneBasedList<Slide> Slides { get; } = new OneBasedList<Slide>();

        public void PrintOut()
        {
            PrintSystem.Print(PrintSystem.DefaultPrinter, Slides.Select(slide =>
            {
                var page = new PrintPage { Width = PageSetup.SlideWidth, Height = PageSetup.SlideHeight };
                page.Lines.AddRange(slide.Shapes.Select(shape => shape.TextFrame.TextRange.Text));
                return page;
            }).ToList());
        }

        public void Close() { _owner.Remove(this); }
    }

    public class PageSetup
    {
        public MsoOrientation SlideOrientation { get; set; }
        public float SlideWidth { get; internal set; }
        public float SlideHeight { get; internal set; }
    }

    public class PrintOptions
    {
        /// <summary>
        /// Ignored here: PrintOut hands its pages over before it returns, whereas PowerPoint prints
        /// in the background when this is msoTrue.
        /// </summary>
        public MsoTriState PrintInBackground { get; set; }
    }

    public class Slide
    {
        public Shapes Shapes { get; } = new Shapes();
    }

    public class Shapes : OneBasedList<Shape>
    {
        /// <summary>
        /// The orientation, position and size are ignored, unlike PowerPoint, which places the
        /// label there.
        /// </summary>
        public Shape AddLabel(MsoTextOrientation orientation, float left, float top, float width, float height)
        {
            var shape = new Shape();
            Add(shape);
            return shape;
        }
    }

    public class Shape
    {
        public TextFrame TextFrame { get; } = new TextFrame();
    }

    public class TextFrame
    {
        public TextRange TextRange { get; } = new TextRange();
    }

    public class TextRange
    {
        public string Text { get; set; } = "";
        public Font Font { get; } = new Font();
    }

    public class Font
    {
        public string Name { get; set; }
        public float Size { get; set; }
    }
}
