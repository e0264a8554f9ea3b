/*
 * End-to-end tests of the converters. Each test builds Office files with Files in a fresh folder,
 * then runs a converter's manager, the ppt2pdf executable, or VBWord. It then checks the page
 * sizes in points, the output names and what is left in the folder. Run and RunDoc2pdf block until
 * the manager reports it is done.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Transform;
using Xunit;

public class ConversionTests
{
    static CommandLineOptions Options(string source, string extension, string format = "", string printer = "PDFCreator", int timeout = 15, string output = "")
    {
        var options = new CommandLineOptions { formatExtension = extension, _format = format, pdfCreatorPrinterName = printer, timeout = timeout };
        options.source = source;
        options.output = output;
        return options;
    }

    static void Wait(Func<bool> done)
    {
        // Polls every 100 ms for up to 60 seconds; the final assert turns a run that never ends
        // into a failure instead of a hung test.
        DateTime deadline = DateTime.Now.AddSeconds(60);
        while (!done() && DateTime.Now < deadline) Thread.Sleep(100);
        Assert.True(done());
    }

    static void Run(CommandLineOptions options, Transformer transformer)
    {
        var manager = new TransformManager(options, transformer);
        manager.performTransform();
        Wait(() => manager.Finalized);
    }

    static void RunDoc2pdf(string source, string format = "")
    {
        // doc2pdf's manager reports completion through AllDone rather than Finalized.
        var opt = new doc2pdf.CommandLineOptions { timeout = 5, _format = format };
        opt.source = source;
        opt.output = "";
        var manager = new doc2pdf.TransformManager(opt);
        manager.performTransform();
        Wait(() => manager.AllDone);
    }

    [Fact]
    public void Xls2pdf_prints_each_sheet_on_the_paper_its_width_and_height_call_for()
    {
        string dir = Files.NewFolder(), book = Path.Combine(dir, "book.xlsx");
        // Widths are in characters: 11.57 rounds to 81 pixels, 60.75 points, so ten columns give
        // 607.5. A 0 keeps the 48-point default, so 28 columns, A to AB, give 1344. Forty 15-point
        // rows give 600.
        Files.Workbook(book,
            ("A1:C5", 0, 0, 0),       // 144 pt wide: A4 portrait
            ("A1:J10", 11.57, 0, 0),  // 607 pt wide, 150 pt high: A4 landscape
            ("A1:J40", 11.57, 0, 0),  // 607 pt wide, 600 pt high: A3 portrait
            ("A1:L5", 14.57, 0, 0),   // 918 pt wide: A3 landscape
            ("A1:AB5", 0, 0, 0),      // 1344 pt wide: A3 landscape
            ("A1:B2", 0, 0, 20));     // narrow cells under a 960 pt wide shape: A3 landscape
        Run(Options(book, "xlsx", "pdf"), new xls2pdf.XLSTransformer());
        // Each entry is one page's width and height in points, in sheet order, with A4 portrait at
        // 595 by 842 and A3 portrait at 842 by 1191.
        Assert.Equal(new[] { "595 842", "842 595", "842 1191", "1191 842", "1191 842", "1191 842" }, Files.PageSizes(Path.Combine(dir, "book.pdf")));
        Assert.Equal(new[] { "book.pdf", "book.xlsx" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));

        // A chart sheet isn't a worksheet: the run waits for no page of it.
        string charts = Path.Combine(dir, "charts.xlsx");
        // The null range makes the middle sheet a chart sheet, so Sheets counts three while
        // Worksheets counts two.
        Files.Workbook(charts, ("A1:C5", 0, 0, 0), (null, 0, 0, 0), ("A1:C5", 0, 0, 0));
        var started = DateTime.Now;
        Run(Options(charts, "xlsx", "pdf"), new xls2pdf.XLSTransformer());
        // Five seconds is well under the 15-second default timeout, so a run that waited for a
        // third page would fail here.
        Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(5), "waited for a page of the chart sheet");
        Assert.Equal(new[] { "595 842", "595 842" }, Files.PageSizes(Path.Combine(dir, "charts.pdf")));
    }

    [Fact]
    public void Ppt2pdf_prints_a_deck_to_PDF_A_by_default()
    {
        string dir = Files.NewFolder(), deck = Path.Combine(dir, "deck.pptx");
        Files.Deck(deck, 3);
        Run(Options(deck, "ppt"), new ppt2pdf.PPTTransformer());
        string pdf = Path.Combine(dir, "deck.pdf");
        Assert.Equal(new[] { "720 540", "720 540", "720 540" }, Files.PageSizes(pdf));
        // Ghostscript's PDF/A output carries a pdfaid:part entry in its XMP metadata, which plain
        // pdfwrite output lacks.
        Assert.Contains("pdfaid:part", File.ReadAllText(pdf));
        Assert.Equal(new[] { "deck.pdf", "deck.pptx" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void Ppt2pdf_prints_a_deck_to_a_JPEG_a_slide()
    {
        string dir = Files.NewFolder(), deck = Path.Combine(dir, "deck.pptx");
        Files.Deck(deck, 2);
        var options = Options(deck, "ppt", "jpg");
        var started = DateTime.Now;
        Run(options, new ppt2pdf.PPTTransformer());
        // Ending before the timeout shows the run finished on its two pages, not by the timer.
        Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(options.timeout), "ended by its timeout");
        // One file per slide, numbered from 1 by the %d that one-page-per-file autosaving adds to
        // the name.
        Assert.Equal(new[] { "deck.pptx", "deckpptx1.jpg", "deckpptx2.jpg" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void A_folder_converts_into_the_same_tree_under_the_output_folder()
    {
        string dir = Files.NewFolder(), output = Path.Combine(Files.NewFolder(), "out");
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        Files.Deck(Path.Combine(dir, "a.pptx"), 1);
        Files.Deck(Path.Combine(dir, "sub", "b.pptx"), 1);
        Files.Workbook(Path.Combine(dir, "c.xlsx"), ("A1:A1", 0, 0, 0));
        Run(Options(dir, "ppt", "pdf", output: output), new ppt2pdf.PPTTransformer());
        Assert.True(File.Exists(Path.Combine(output, "a.pdf")));
        Assert.True(File.Exists(Path.Combine(output, "sub", "b.pdf")));
        Assert.False(File.Exists(Path.Combine(output, "c.pdf")));
    }

    [Fact]
    public void A_job_sent_to_another_printer_times_out_and_the_run_ends()
    {
        string dir = Files.NewFolder(), deck = Path.Combine(dir, "deck.pptx");
        Files.Deck(deck, 1);
        // Runs ppt2pdf.exe in its own process with -p naming a printer that does not exist, so
        // only the timeout can end the job. Standard output is read to its end before WaitForExit.
        var run = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ppt2pdf.exe")}\" -p NoSuchPrinter \"{deck}\"")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        Assert.Contains("檔案【" + deck + "】轉置失敗", output);
        Assert.Contains("所有轉置工作完成", output);
        Assert.Equal(new[] { "deck.pptx" }, Directory.GetFiles(dir).Select(Path.GetFileName));
    }

    [Fact]
    public void A_folder_without_matching_files_ends_the_run()
    {
        string dir = Files.NewFolder();
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
        Run(Options(dir, "ppt"), new ppt2pdf.PPTTransformer());
        // doc2pdf also runs on the same folder, and both runs must end with nothing converted.
        RunDoc2pdf(dir);
        Assert.Equal(new[] { "notes.txt" }, Directory.GetFiles(dir).Select(Path.GetFileName));
    }

    [Fact]
    public void Doc2pdf_prints_a_document_with_its_shapes_moved_onto_the_page()
    {
        string dir = Files.NewFolder(), report = Path.Combine(dir, "report.docx");
        Files.Document(report, (551, 100, 200, 100));
        byte[] before = File.ReadAllBytes(report);
        RunDoc2pdf(report, "pdf");
        Assert.Equal(new[] { "595 842" }, Files.PageSizes(Path.Combine(dir, "report.pdf")));
        // Moving shapes saves the document it opens, so equal bytes show the source itself was
        // never saved over.
        Assert.Equal(before, File.ReadAllBytes(report));
        // Word has quit: neither the copy nor Word's owner file ~$… is left.
        Assert.Equal(new[] { "report.docx", "report.pdf" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));
    }

    [Fact]
    public void VBWord_moves_shapes_beyond_the_right_or_bottom_edge_back_onto_the_page()
    {
        string dir = Files.NewFolder(), file = Path.Combine(dir, "shapes.docx");
        Files.Document(file, (500, 100, 200, 50), (100, 800, 50, 100), (100, 100, 50, 50));
        var word = new VBWord.VBWord();
        word.MoveObject(file);
        word.Quit();
        // After Quit no ~$ owner file is left beside the saved document.
        Assert.Equal(new[] { "shapes.docx" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        var offsets = System.Text.RegularExpressions.Regex.Matches(Files.DocumentXml(file), "<wp:posOffset>([0-9]+)</wp:posOffset>")
            .Cast<System.Text.RegularExpressions.Match>().Select(m => long.Parse(m.Groups[1].Value) / 12700).ToArray();
        // Shape one: 500 + 200 = 700 > 595, so Left becomes 395. Shape two: 800 + 100 = 900 > 842,
        // so Top becomes 742. Shape three fits and stays at 100, 100.
        Assert.Equal(new long[] { 395, 100, 100, 742, 100, 100 }, offsets);
    }
}
