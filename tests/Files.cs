/*
 * Each builder writes its parts as entries of a new zip through Zip, so a package holds only the
 * XML the test asks for and nothing else. Workbook numbers every sheet and links it from the
 * workbook's relationships, and adds a drawing part for sheets with a shape. Deck writes only the
 * slide list and the slide size. Document places page-relative anchors in one body. DocumentXml
 * and PageSizes read results back as text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

// Makes small Office Open XML files for the tests, and reads back what the programs wrote.
static class Files
{
    /// <summary>
    /// Serves both as the r: namespace and as the prefix of every relationship Type.
    /// </summary>
    const string R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    public static string NewFolder()
    {
        // The "N" format gives 32 hex digits without hyphens, so each call gets its own folder
        // under the temp path.
        string dir = Path.Combine(Path.GetTempPath(), "office2pdf-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Create mode opens the path as a new file, so it must not exist yet; each entry's writer is
    /// disposed before the next entry is created, as a zip in this mode allows only one open entry.
    /// </summary>
    static void Zip(string path, params (string name, string xml)[] parts)
    {
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            foreach (var part in parts)
                using (var w = new StreamWriter(zip.CreateEntry(part.name).Open())) w.Write(part.xml);
    }

    // Each sheet: its used range, the width of its columns in characters (0: Excel's default) and,
    // where it has one, a shape from column shapeFrom to column shapeTo (zero-based). A null range: a chart sheet.
    public static void Workbook(string path, params (string range, double width, int shapeFrom, int shapeTo)[] sheets)
    {
        var parts = new System.Collections.Generic.List<(string, string)>();
        var sheetList = new StringBuilder();
        var rels = new StringBuilder();
        // Counting from 1 keeps the sheet name, sheetId, rId and part number equal: the third
        // sheet is S3, rId3, sheet3.xml.
        for (int i = 1; i <= sheets.Length; i++)
        {
            var s = sheets[i - 1];
            sheetList.Append($"<sheet name='S{i}' sheetId='{i}' r:id='rId{i}'/>");
            if (s.range == null)
            {
                rels.Append($"<Relationship Id='rId{i}' Type='{R}/chartsheet' Target='chartsheets/sheet{i}.xml'/>");
                parts.Add(($"xl/chartsheets/sheet{i}.xml", "<chartsheet xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'/>"));
                continue;
            }
            rels.Append($"<Relationship Id='rId{i}' Type='{R}/worksheet' Target='worksheets/sheet{i}.xml'/>");
            // One col element covers columns 1 to 50; a width of 0 leaves out cols.
            string cols = s.width > 0 ? $"<cols><col min='1' max='50' width='{s.width}'/></cols>" : "";
            // rId1 points into the sheet's own rels part written below, so every sheet can reuse
            // it.
            string drawing = s.shapeTo > 0 ? "<drawing r:id='rId1'/>" : "";
            parts.Add(($"xl/worksheets/sheet{i}.xml", $"<worksheet xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main' xmlns:r='{R}'><dimension ref='{s.range}'/>{cols}<sheetData/>{drawing}</worksheet>"));
            // A shapeTo of 0 means no shape, so a shape that ends at column 0 can't be described.
            if (s.shapeTo == 0) continue;
            parts.Add(($"xl/worksheets/_rels/sheet{i}.xml.rels", $"<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'><Relationship Id='rId1' Type='{R}/drawing' Target='../drawings/drawing{i}.xml'/></Relationships>"));
            // The anchor spans rows 0 to 4 with zero offsets; from 2 to 5 it runs from the left
            // edge of column C to the left edge of column F.
            parts.Add(($"xl/drawings/drawing{i}.xml", "<xdr:wsDr xmlns:xdr='http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing'><xdr:twoCellAnchor>"
                + $"<xdr:from><xdr:col>{s.shapeFrom}</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>0</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:from>"
                + $"<xdr:to><xdr:col>{s.shapeTo}</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>4</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:to></xdr:twoCellAnchor></xdr:wsDr>"));
        }
        // Added after the loop, as they need the complete sheet and relationship lists.
        parts.Add(("xl/workbook.xml", $"<workbook xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main' xmlns:r='{R}'><sheets>{sheetList}</sheets></workbook>"));
        parts.Add(("xl/_rels/workbook.xml.rels", $"<Relationships xmlns='http://schemas.openxmlformats.org/package/2006/relationships'>{rels}</Relationships>"));
        Zip(path, parts.ToArray());
    }

    public static void Deck(string path, int slides)
    {
        // Slide ids start at 256: three slides give 256, 257 and 258 with rId1 to rId3.
        string ids = string.Concat(Enumerable.Range(1, slides).Select(i => $"<p:sldId id='{255 + i}' r:id='rId{i}'/>"));
        Zip(path, ("ppt/presentation.xml", $"<p:presentation xmlns:p='http://schemas.openxmlformats.org/presentationml/2006/main' xmlns:r='{R}'><p:sldIdLst>{ids}</p:sldIdLst><p:sldSz cx='9144000' cy='6858000'/></p:presentation>"));
    }

    // An A4 document with floating shapes at (left, top), width × height, in points.
    public static void Document(string path, params (int left, int top, int width, int height)[] shapes)
    {
        // 12700 EMU make a point, so a left of 72 becomes a posOffset of 914400.
        string anchors = string.Concat(shapes.Select(s => "<w:p><w:r><w:drawing><wp:anchor>"
            + $"<wp:positionH relativeFrom='page'><wp:posOffset>{s.left * 12700}</wp:posOffset></wp:positionH>"
            + $"<wp:positionV relativeFrom='page'><wp:posOffset>{s.top * 12700}</wp:posOffset></wp:positionV>"
            + $"<wp:extent cx='{s.width * 12700}' cy='{s.height * 12700}'/></wp:anchor></w:drawing></w:r></w:p>"));
        // Page sizes are in twentieths of a point: 11900 × 16840 is 595 × 842 points.
        Zip(path, ("word/document.xml", "<w:document xmlns:w='http://schemas.openxmlformats.org/wordprocessingml/2006/main' xmlns:wp='http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing'>"
            + $"<w:body>{anchors}<w:sectPr><w:pgSz w:w='11900' w:h='16840'/></w:sectPr></w:body></w:document>"));
    }

    public static string DocumentXml(string path)
    {
        using (var zip = ZipFile.OpenRead(path))
        using (var r = new StreamReader(zip.GetEntry("word/document.xml").Open())) return r.ReadToEnd();
    }

    // The page sizes of a PDF that Ghostscript wrote, in page order.
    public static string[] PageSizes(string pdf)
    {
        // Only MediaBox entries that start at 0 0 and appear as plain text match, returned in file
        // order; "/MediaBox [0 0 595 842]" gives "595 842".
        string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
        return System.Text.RegularExpressions.Regex.Matches(text, @"/MediaBox \[0 0 ([0-9.]+ [0-9.]+)\]")
            .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToArray();
    }
}
