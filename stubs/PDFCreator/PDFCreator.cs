// Stand-in for PDFCreator 1.2.2 (pdfforge's virtual printer and its COM server), which can't be had here.
// It serves the printer named PDFCreator: jobs sent there queue up, and while the printer isn't stopped it
// takes them one at a time on its own thread and autosaves each through Debian's Ghostscript (gs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;

namespace PDFCreator
{
    public class clsPDFCreatorOptions
    {
        public int UseAutosave;
        public int UseAutosaveDirectory;
        public string AutosaveDirectory = "";
        public string AutosaveFilename = "";
        public int AutosaveFormat;
        public int AutosaveStartStandardProgram;
        public int AllowSpecialGSCharsInFilenames;
        public int PDFCompressionColorCompressionChoice;
        public int JPEGResolution = 150;
        public int OnePagePerFile;
    }

    public class clsPDFCreatorError
    {
        public string Description = "";
    }

    public delegate void __clsPDFCreator_eReadyEventHandler();
    public delegate void __clsPDFCreator_eErrorEventHandler();

    public class clsPDFCreator
    {
        readonly List<List<PrintPage>> _jobs = new List<List<PrintPage>>();
        Thread _worker;
        bool _running;

        public event __clsPDFCreator_eReadyEventHandler eReady;
        public event __clsPDFCreator_eErrorEventHandler eError;

        public clsPDFCreatorOptions cOptions { get; set; } = new clsPDFCreatorOptions();
        public bool cPrinterStop { get; set; }
        /// <summary>
        /// cVisible has no effect here, whereas in PDFCreator it shows or hides its window.
        /// </summary>
        public bool cVisible { get; set; }
        public clsPDFCreatorError cError { get; private set; } = new clsPDFCreatorError();

        public int cCountOfPrintjobs
        {
            get { lock (_jobs) return _jobs.Count; }
        }

        public bool cStart()
        {
            PrintSystem.PDFCreatorPort = pages => { lock (_jobs) _jobs.Add(pages); };
            _running = true;
            _worker = new Thread(processJobs) { IsBackground = true };
            _worker.Start();
            return true;
        }

        public bool cClose()
        {
            _running = false;
            PrintSystem.PDFCreatorPort = null;
            return true;
        }

        public void cCombineAll()
        {
            lock (_jobs)
            {
                List<PrintPage> all = _jobs.SelectMany(job => job).ToList();
                _jobs.Clear();
                if (all.Count > 0) _jobs.Add(all);
            }
        }

        public void cClearCache()
        {
            lock (_jobs) _jobs.Clear();
        }

        // Prints a file through the program its type opens with; here, a page that carries its name.
        public void cPrintFile(string filename)
        {
            var page = new PrintPage { Width = 595, Height = 842 };
            page.Lines.Add(Path.GetFileName(filename));
            PrintSystem.Print("PDFCreator", new List<PrintPage> { page });
        }

        void processJobs()
        {
            while (_running)
            {
                List<PrintPage> job = null;
                lock (_jobs)
                {
                    if (!cPrinterStop && _jobs.Count > 0)
                    {
                        job = _jobs[0];
                        _jobs.RemoveAt(0);
                    }
                }
                if (job == null)
                {
                    Thread.Sleep(100);
                    continue;
                }
                try
                {
                    autosave(job, cOptions);
                }
                catch (Exception e)
                {
                    cError = new clsPDFCreatorError { Description = e.Message };
                    raise(() => eError?.Invoke());
                    continue;
                }
                raise(() => eReady?.Invoke());
            }
        }

        // An exception in the caller's handler goes back to the caller, not into the printer.
        static void raise(Action handler)
        {
            try { handler(); } catch { }
        }

        static void autosave(List<PrintPage> job, clsPDFCreatorOptions options)
        {
            string device, extension;
            // Only formats 0, 2 and 9 are written here, and any other raises eError. PDFCreator
            // itself also writes further formats such as PNG and TIFF.
            switch (options.AutosaveFormat)
            {
                case 0: device = "-sDEVICE=pdfwrite"; extension = ".pdf"; break;
                case 9: device = "-sDEVICE=pdfwrite -dPDFA=1 -dPDFACompatibilityPolicy=1 -sColorConversionStrategy=RGB"; extension = ".pdf"; break;
                case 2: device = "-sDEVICE=jpeg -r" + options.JPEGResolution; extension = ".jpg"; break;
                default: throw new NotSupportedException("AutosaveFormat " + options.AutosaveFormat);
            }
            string name = options.AutosaveFilename;
            if (name.EndsWith(extension, StringComparison.OrdinalIgnoreCase)) name = name.Substring(0, name.Length - extension.Length);
            if (options.OnePagePerFile == 1) name += "%d";
            string output = Path.Combine(options.AutosaveDirectory, name + extension);
            string postScript = Path.GetTempFileName();
            try
            {
                File.WriteAllText(postScript, toPostScript(job), Encoding.ASCII);
                var gs = Process.Start(new ProcessStartInfo("gs", "-q -dSAFER -dBATCH -dNOPAUSE " + device + " -sOutputFile=\"" + output + "\" \"" + postScript + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                });
                string errors = gs.StandardError.ReadToEnd() + gs.StandardOutput.ReadToEnd();
                gs.WaitForExit();
                if (gs.ExitCode != 0) throw new IOException("Ghostscript could not write " + output + ": " + errors);
            }
            finally
            {
                File.Delete(postScript);
            }
        }

        static string toPostScript(List<PrintPage> pages)
        {
            var ps = new StringBuilder("%!PS-Adobe-3.0\n");
            foreach (PrintPage page in pages)
            {
                ps.AppendFormat(CultureInfo.InvariantCulture, "<< /PageSize [{0} {1}] >> setpagedevice\n", page.Width, page.Height);
                ps.Append("/Helvetica findfont 10 scalefont setfont\n");
                float y = page.Height - 36;
                foreach (string line in page.Lines)
                {
                    string text = new string(line.Select(c => c < 32 || c > 126 ? '?' : c).ToArray())
                        .Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    ps.AppendFormat(CultureInfo.InvariantCulture, "36 {0} moveto ({1}) show\n", y, text);
                    y -= 14;
                }
                ps.Append("showpage\n");
            }
            return ps.ToString();
        }
    }
}
