/*
 * Holds the parsed command-line settings and resolves the source and output paths. The parser
 * fills the option fields and Items from the arguments. Main then assigns source before output,
 * because the output setter reads isDirectory, and only the source setter sets it. GetUsage builds
 * the help text and raises showHelp, so Main can tell a help request from a parse failure.
 */
using System;
using CommandLine;
using CommandLine.Text;
using System.Collections.Generic;

namespace doc2pdf
{
    class CommandLineOptions
    {
        [Option("p", "printer", HelpText = "PDFCreator 印表機名稱")]
               public string pdfCreatorPrinterName = "PDFCreator";

        [Option("l", "log", HelpText = "記錄檔路徑")]
        public string logFile = "";

        [Option("t", "timeout", HelpText = "逾時(單位：秒，default：15秒)")]
        public int timeout = 15;

        [Option("v", "verbose", HelpText = "轉置過程顯示於命令列視窗")]
        public bool verbose = false;

        [Option("f", "format", HelpText = "指定PDF格式,PDF/PDFA")]
        public string _format = "";

        /// <summary>
        /// Positional arguments: the first is the source file or directory, and the second, when
        /// present, is the output path. The list is declared with a maximum of two elements.
        /// </summary>
        [ValueList(typeof(List<string>), MaximumElements = 2)]
        public IList<string> Items = null;

        public Boolean showHelp = false;

        private string _source="";
        private string _output="";
        public Boolean isDirectory = false;

        [HelpOption("h", "help", HelpText = "顯示說明")]
        public string GetUsage()
        {
            // Set before the text is built, so that Main exits instead of converting when help was
            // requested.
            showHelp = true;
            var help = new HelpText(Program._headingInfo);
            help.AdditionalNewLineAfterOption = true;
            help.AddPreOptionsLine(" ");
            help.AddPreOptionsLine("  使用方式: doc2pdf -l C:\\doc2pdf.log -t 120 C:\\docfile.doc C:\\pdffile.pdf");
            help.AddPreOptionsLine("            doc2pdf -l C:\\doc2pdf.log -t120 C:\\docfile.doc");
            help.AddPreOptionsLine("            doc2pdf -l C:\\doc2pdf.log -v -f pdf -t 120 C:\\docfile.doc");
            help.AddPreOptionsLine("            doc2pdf -l C:\\doc2pdf.log -v -f pdfa -t 120 C:\\docfile.doc");
            help.AddPreOptionsLine("            doc2pdf -l C:\\doc2pdf.log -v -f pdfa -t 120 C:\\docfile.doc");
            help.AddOptions(this);
            return help;
        }

        public string source
        {
            get { return _source; }
            // A directory path also sets isDirectory. Nothing resets it to false, so assigning a
            // file path later leaves the earlier flag in place.
            set 
            {
                if (System.IO.Directory.Exists(value))
                {
                    _source = value;
                    isDirectory = true;
                }
                else
                {
                    _source = value;
                }
            }
        }

        public string output
        {
            get { return _output; }
            set 
            {
                // For a directory source, an empty output means the PDFs go beside their sources.
                // A non-empty output is created as a directory, with creation errors ignored, and
                // stored as given.
                if (isDirectory)
                {
                    if (value == "")
                    {
                        _output = source;
                    }
                    else
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(value);
                        }
                        catch
                        {
                        }
                        _output = value;
                    }
                }
                else
                {
                    _output = value;
                }
            }
        }

        public string format
        {
            get
            {
                return _format;
            }
            set
            {
                _format = value;
            }
        }

    }
}
