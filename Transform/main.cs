/*
 * Converts one file, or every matching file under a directory, by sending each through a PDF
 * printer queue one at a time, then restores the machine's default printer. TransformManager
 * switches the default printer in its constructor and builds the file list. For each file it fills
 * the shared Transformer's source, output and temp paths, then runs printToPDF on a new thread. A
 * timer adds up idle time and gives up on a file that passes the timeout. The ready handler
 * advances to the next file; once IsDone is set, the timer waits for the print queue to empty and
 * calls finalize. Util.handleOption parses arguments into CommandLineOptions, and Util also holds
 * the WMI printer, process and logging helpers.
 */
using System;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using PDFCreator;
using System.Management;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CommandLine;
using CommandLine.Text;
using System.Timers;
namespace Transform
{
    public partial class TransformManager
    {
        /// <summary>
        /// Printer that was the default before the constructor replaced it; finalize sets it back.
        /// </summary>
        string _defaultPrinterName = "";
        private clsPDFCreator _pdfCreator;
        private clsPDFCreatorError _pdfCreatorError;
        private System.Timers.Timer timer;
        private Thread _thread;
        /// <summary>
        /// Files to convert, in order; _currentFileIndex points at the one in progress and is only
        /// ever incremented.
        /// </summary>
        string[] _aryAllFile = new string[0];
        int _currentFileIndex = 0;
        public bool IsDone { get => _isDone; set => _isDone = value; }
        bool _isDone = false;
        /// <summary>
        /// Unique scratch path in the source file's folder, handed to the transformer for each file
        /// and removed by deleteTempFile.
        /// </summary>
        string _tempSourceFile = "";
        private CommandLineOptions _commandLineOptions;
        private Transformer _transformer;
        /// <summary>
        /// Index the timer was last armed for; idle time builds up only while the current index
        /// still equals it.
        /// </summary>
        int _timerStartIndex = 0;
        /// <summary>
        /// Temp files whose deletion threw; fileDeleteError tries them again during finalize.
        /// </summary>
        List<string> fileDeleteErrorList = new List<string>();
        public bool Finalized { get => _finalized; set => _finalized = value; }
        bool _finalized = false;
        /// <summary>
        /// Kills running PDFCreator processes, then reads the current default printer before making
        /// the configured printer the default, so print jobs land in it. Reading first matters:
        /// reversing the two steps would make finalize restore the wrong printer. It also links the
        /// transformer back to this manager.
        /// </summary>
        public TransformManager(CommandLineOptions commandLineOptions, Transformer transformer)
        {
            Util.KillAllProcesses("PDFCreator");
            _defaultPrinterName = Util.getDefaultPrinter();
            _commandLineOptions = commandLineOptions;
            if (_commandLineOptions.verbose) Util.log("將預設印表機由【" + _defaultPrinterName + "】改為【" + commandLineOptions.pdfCreatorPrinterName + "】");
            Util.setDefaultPrinter(commandLineOptions.pdfCreatorPrinterName);
            transformer.transformManager = this;
            _transformer = transformer;
        }
        /// <summary>
        /// Milliseconds added by timer ticks, compared against timeout * 1000 (a timeout of 20
        /// gives 20000 ms).
        /// </summary>
        int totalIdleTime = 0;
        public void resetTimeOut()
        {
            totalIdleTime = 0;
        }
        /// <summary>
        /// Calls init, then fills an empty file list, either by a recursive scan of the source
        /// directory or with the single source file. It starts the first file, or marks the run
        /// done when nothing matched.
        /// </summary>
        public void performTransform()
        {
            init();
            if (_aryAllFile.Length == 0)
            {
                if (_commandLineOptions.isDirectory)
                {
                    processDirectory(_commandLineOptions.source);
                }
                else
                    _aryAllFile = new string[] { _commandLineOptions.source };
            }
            Console.Write(_aryAllFile.Length);
            if (_aryAllFile.Length > 0)
            {
                executeThread();

            }
            else
            {
                if (_commandLineOptions.verbose) Util.log("無檔案");
                IsDone = true;
            }
        }
        /// <summary>
        /// Sets up one file's paths and starts its conversion thread. The timer is off while paths
        /// are prepared and comes back on only after the thread starts, so a tick cannot see
        /// half-set state.
        /// </summary>
        void executeThread()
        {

            resetTimeOut();
            timer.Enabled = false;
            _transformer.sourceFile = _aryAllFile[_currentFileIndex];
            _transformer.option = _commandLineOptions.format;
            if (_commandLineOptions.isDirectory)
            {
                if (_commandLineOptions.output == "")
                {
                    _transformer.outputFile = Util.getOutputFileName((_transformer.sourceFile), _commandLineOptions);
                }
                else
                {
                    // Mirrors the source tree under the output folder. For source C:\in and file
                    // C:\in\sub\a.doc, the file's folder with the source root stripped, here \sub,
                    // is appended to output after a separator, and that folder is created if
                    // absent.
                    string targetDir = _commandLineOptions.output + Path.DirectorySeparatorChar + Util.getSourceFileDir(_transformer.sourceFile).Replace(_commandLineOptions.source.TrimEnd(Path.DirectorySeparatorChar), "");
                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);
                    }
                    _transformer.outputFile = Util.getOutputFileName(targetDir + Path.DirectorySeparatorChar + Path.GetFileName(_transformer.sourceFile), _commandLineOptions);
                }
            }
            else
            {
                // Single-file mode writes the result back into the options. A bare name such as
                // out.pdf has no directory, so it is prefixed with the source file's folder.
                if (_commandLineOptions.output == "")
                {
                    _commandLineOptions.output = Util.getOutputFileName((_transformer.sourceFile), _commandLineOptions);
                }
                if (Path.GetDirectoryName(_commandLineOptions.output) == "")
                {
                    _commandLineOptions.output = Path.GetDirectoryName(_transformer.sourceFile) + Path.DirectorySeparatorChar + _commandLineOptions.output;
                }
                _transformer.outputFile = _commandLineOptions.output;
            }
            // Keeps drawing tick-based names until one does not exist. A .eml source gets an .htm
            // temp name; any other source keeps its own extension, e.g. C:\in\a.doc gives
            // C:\in\<ticks>.doc.
            do
            {
                _tempSourceFile = Path.GetDirectoryName(_transformer.sourceFile) + Path.DirectorySeparatorChar + DateTime.Now.Ticks.ToString() + (Path.GetExtension(_transformer.sourceFile).ToLower() == ".eml" ? ".htm" : Path.GetExtension(_transformer.sourceFile));
            } while (File.Exists(_tempSourceFile));
            _transformer._tempSourceFile = _tempSourceFile;
            _transformer._pdfCreator = _pdfCreator;
            _thread = new Thread(_transformer.printToPDF);
            _thread.Start();
            timer.Enabled = true;
            if (_commandLineOptions.verbose) Util.log("timer_Enabled " + DateTime.Now.ToString("mm:ss") + " _tempSourceFile " + _tempSourceFile);
            _timerStartIndex = _currentFileIndex;
        }
        /// <summary>
        /// Runs in two phases. Once IsDone is set, it adds idle time and finalizes as soon as the
        /// PDF creator reports zero print jobs. Past the timeout it clears the creator's cache,
        /// logs a failure and finalizes anyway. Before that, a timeout kills the transformer's
        /// external process (if it names one), aborts the worker thread, deletes the temp file and
        /// moves to the next file or marks the run done.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_commandLineOptions.verbose) Util.log("timer_Elapsed " + DateTime.Now.ToString("mm:ss") + " _tempSourceFile " + _tempSourceFile);
            if (IsDone == true)
            {
                totalIdleTime += (int)timer.Interval;
                int countOfPrintJobs = _pdfCreator.cCountOfPrintjobs;
                if (countOfPrintJobs == 0)
                {
                    finalize();
                }
                else
                {
                    if (totalIdleTime >= _commandLineOptions.timeout * 1000)
                    {
                        Util.log("1");
                        _pdfCreator.cClearCache();
                        Util.log("檔案【" + _aryAllFile[_currentFileIndex] + "】轉置失敗");
                        finalize();
                    }
                }
            }
            else
            {
                if (_currentFileIndex == _timerStartIndex)
                {
                    totalIdleTime += (int)timer.Interval;
                    Util.log("totalIdleTime" + totalIdleTime);
                }
                if (totalIdleTime >= _commandLineOptions.timeout * 1000)
                {
                    Util.log("totalIdleTime【" + totalIdleTime + "】");
                    if (_transformer.exeName() != "")
                    {
                        Util.KillAllProcesses(_transformer.exeName());
                    }
                    _thread.Abort();
                    Util.log("檔案【" + _aryAllFile[_currentFileIndex] + "】轉置失敗");
                    deleteTempFile();
                    if (_currentFileIndex < _aryAllFile.Length - 1)
                    {
                        _currentFileIndex++;
                        executeThread();
                    }
                    else
                    {
                        IsDone = true;
                        // Resetting here gives the waiting-for-queue phase its own full timeout
                        // window.
                        resetTimeOut();
                    }
                }
            }

        }
        /// <summary>
        /// Stops and disposes the timer first, so no later tick calls finalize again. It then
        /// restores the printer and closes the creator. Forcing a collection and waiting for
        /// finalizers before retrying deletions lets released objects go first. Finalized is set
        /// last, as the signal that everything is finished.
        /// </summary>
        void finalize()
        {
            timer.Enabled = false;
            timer.Close();
            timer.Dispose();
            Util.setDefaultPrinter(_defaultPrinterName);
            if (_commandLineOptions.verbose) Util.log("還原預設印表機：" + _defaultPrinterName);
            Util.log(" ");
            Util.log("所有轉置工作完成");
            _pdfCreator.cClose();
            _pdfCreator = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            fileDeleteError();
            _finalized = true;
        }


        /// <summary>
        /// Polls every 250 ms until the transformer's process has exited, so the next file never
        /// starts while the converting program still runs. For jpg output it renders images from
        /// the output file. It then removes the temp file and either starts the next file or marks
        /// the run done.
        /// </summary>
        private void _pdfCreator_eReady()
        {
            while (_transformer.p != null && !_transformer.p.HasExited)
            {
                Thread.Sleep(250);
            }
            if (_commandLineOptions.verbose)
            {
                Util.log("檔案【" + _aryAllFile[_currentFileIndex] + "】轉置完成，進度： " + (_currentFileIndex + 1) + "/" + _aryAllFile.Length);
                Util.log(" ");
            }
            if (_commandLineOptions.format.ToLower() == "jpg")
            {
                _transformer.GenerateThumbnailImage();
            }
            deleteTempFile();
            if (_currentFileIndex < _aryAllFile.Length - 1)
            {
                if (_commandLineOptions.verbose) Util.log("準備下一個檔案");
                _currentFileIndex++;
                executeThread();
            }
            else
            {
                IsDone = true;
                resetTimeOut();
            }
        }
        /// <summary>
        /// A missing temp file is a no-op. A failed delete is logged and queued for the retry pass
        /// in finalize instead of stopping the run.
        /// </summary>
        void deleteTempFile()
        {
            if (File.Exists(_tempSourceFile))
            {
                if (_commandLineOptions.verbose) Util.log("準備刪除暫存檔案" + _tempSourceFile);
                try
                {
                    if (File.Exists(_tempSourceFile))
                    {
                        File.Delete(_tempSourceFile);
                        if (_commandLineOptions.verbose) Util.log("已刪除暫存檔案" + _tempSourceFile);
                    }
                }
                catch (Exception e)
                {
                    Util.log(e.Message);
                    fileDeleteErrorList.Add(_tempSourceFile);
                }
            }
        }

        /// <summary>
        /// Keeps the creator's error object, removes the temp file and logs the description. It
        /// does not advance the file index itself.
        /// </summary>
        private void _pdfCreator_eError()
        {
            _pdfCreatorError = _pdfCreator.cError;
            deleteTempFile();
            Util.log("發生錯誤：" + _pdfCreatorError.Description);
        }
        /// <summary>
        /// Depth first: a folder's own files are appended before its subfolders are scanned. The
        /// pattern "*.ext*" with extension doc matches both a.doc and a.docx.
        /// </summary>
        void processDirectory(string srcDir)
        {
            String[] files = Directory.GetFiles(srcDir, "*." + _commandLineOptions.formatExtension + "*");
            _aryAllFile = _aryAllFile.Concat(files).ToArray();

            String[] directories = Directory.GetDirectories(srcDir);
            foreach (string subDir in directories)
            {
                processDirectory(subDir);
            }
        }
        /// <summary>
        /// Second and last attempt at each queued path. Failures are only logged now, and the list
        /// is not cleared.
        /// </summary>
        public void fileDeleteError()
        {
            if (fileDeleteErrorList.Count > 0)
            {
                for (int i = 0; i < fileDeleteErrorList.Count; i++)
                {
                    if (_commandLineOptions.verbose) Util.log("準備刪除暫存檔案" + fileDeleteErrorList[i]);
                    if (File.Exists(fileDeleteErrorList[i]))
                    {
                        try
                        {
                            if (File.Exists(fileDeleteErrorList[i]))
                            {
                                File.Delete(fileDeleteErrorList[i]);
                                if (_commandLineOptions.verbose) Util.log("已刪除暫存檔案" + fileDeleteErrorList[i]);
                            }
                        }
                        catch (Exception e)
                        {
                            Util.log(e.Message);
                        }
                    }
                }
                Util.log("結束暫存檔案刪除程序");
            }
        }
    }

    /// <summary>
    /// Target for the CommandLine parser's attributes. The source and output setters also decide
    /// directory mode and create output folders.
    /// </summary>
    public class CommandLineOptions
    {
        /// <summary>
        /// Sets showHelp so handleOption exits with 0 and does not print the usage text twice. The
        /// example lines are built from toolName and formatExtension.
        /// </summary>
        [HelpOption("h", "help", HelpText = "顯示說明")]
        public string GetUsage()
        {
            showHelp = true;
            var help = new HelpText(headingInfo);

            help.AdditionalNewLineAfterOption = true;
            help.AddPreOptionsLine(" ");
            help.AddPreOptionsLine($"  使用方式: {toolName} -l C:\\{toolName}.log -t 120 C:\\{formatExtension}file.{formatExtension} C:\\pdffile.pdf");
            help.AddPreOptionsLine($"            {toolName} -lC:\\{toolName}.log -t120 C:\\{formatExtension}file.{formatExtension}");
            help.AddPreOptionsLine($"            {toolName} -l C:\\{toolName}.log -v -f pdf -t 120 C:\\{formatExtension}file.{formatExtension}");
            help.AddPreOptionsLine($"            {toolName} -l C:\\{toolName}.log -v -f pdfa -t 120 C:\\{formatExtension}file.{formatExtension}");

            help.AddOptions(this);
            return help;
        }
        [Option("p", "printer", HelpText = "PDFCreator 印表機名稱")]
        public string pdfCreatorPrinterName = "PDFCreator";

        [Option("l", "log", HelpText = "記錄檔路徑")]
        public string logFile = "";

        /// <summary>
        /// In seconds; handleOption raises any value below 15 to 15.
        /// </summary>
        [Option("t", "timeout", HelpText = "逾時(單位：秒，default：15秒)")]
        public int timeout = 20;

        [Option("v", "verbose", HelpText = "轉置過程顯示於命令列視窗")]
        public bool verbose = false;

        [Option("f", "format", HelpText = "指定PDF格式,PDF/PDFA")]
        public string _format = "";

        /// <summary>
        /// Positional arguments, at most two: the source path, then an optional output path.
        /// </summary>
        [ValueList(typeof(List<string>), MaximumElements = 2)]
        public IList<string> Items = null;
        public bool showHelp = false;
        public string headingInfo = "";
        public string toolName = "";
        public string formatExtension = "";
        private string _source = "";
        /// <summary>
        /// Assigning an existing directory also sets isDirectory, which is never set back to false.
        /// </summary>
        public string source
        {
            get { return _source; }
            set
            {
                if (Directory.Exists(value))
                {
                    _source = value;
                    isDirectory = true;
                }
                else
                    _source = value;
            }
        }
        string _output = "";
        /// <summary>
        /// Reads isDirectory, so source must be assigned first. In directory mode an empty value
        /// means writing beside the sources; otherwise the folder is created and any error from
        /// that is ignored.
        /// </summary>
        public string output
        {
            get { return _output; }
            set
            {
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
                            Directory.CreateDirectory(value);
                        }
                        catch { }
                        _output = value;
                    }
                }
                else
                {
                    _output = value;
                }
            }
        }
        public bool isDirectory = false;
        public string format
        {
            get { return _format; }
            set
            {
                _format = value;
            }
        }
    }

    /// <summary>
    /// Holds per-file state that the manager sets before each run. The base printToPDF does
    /// nothing, and the base exeName returns "", meaning there is no external process to kill on
    /// timeout.
    /// </summary>
    public class Transformer
    {
        public Transformer(){}
        /// <summary>
        /// These numbers are written straight into the creator's AutosaveFormat option.
        /// </summary>
        public enum Format
        {
            PDF = 0,
            JPEG = 2,
            PDFA = 9
        }
        public clsPDFCreator _pdfCreator;
        public TransformManager transformManager;
        public string _tempSourceFile = "";
        /// <summary>
        /// Process started by a subclass; the ready handler waits for it to exit.
        /// </summary>
        public Process p = null;
        public string sourceFile = "";
        public string outputFile = "";
        public string option = "";
        /// <summary>
        /// Sets the creator's shared options to autosave silently into the output file's folder in
        /// the chosen format, without opening a viewer. JPEG also gets 300 dpi. The same options
        /// object read from cOptions is returned.
        /// </summary>
        protected clsPDFCreatorOptions preparePrinterOption(Format outputFormat)
        {
            clsPDFCreatorOptions printerOptions = _pdfCreator.cOptions;
            printerOptions.UseAutosave = 1;
            printerOptions.UseAutosaveDirectory = 1;
            printerOptions.AutosaveDirectory = Path.GetDirectoryName(outputFile);
            printerOptions.AutosaveStartStandardProgram = 0;
            printerOptions.AllowSpecialGSCharsInFilenames = 0;
            printerOptions.AutosaveFormat = (int)outputFormat;
            if (outputFormat == Format.JPEG)
            {
                printerOptions.PDFCompressionColorCompressionChoice = 5;
                printerOptions.JPEGResolution = 300;
            }
            if (outputFormat == Format.PDF)
            {
                printerOptions.PDFCompressionColorCompressionChoice = 5;
            }
            return printerOptions;
        }

        public virtual void printToPDF()
        {

        }
        public virtual string exeName()
        {
            return "";
        }
        /// <summary>
        /// Renders outputFile to 300 dpi JPEG pages next to it, using the same device arguments as
        /// the overload below.
        /// </summary>
        public IList<string> GenerateThumbnailImage()
        {
            return GenerateImage(outputFile, false, outputFile, "-dSAFER -dBATCH -dNOPAUSE -r300 -sDEVICE=jpeg -dGraphicsAlphaBits=4");
        }
        public IList<string> GenerateThumbnailImage(string InputFile, bool deletePDF, string filename)
        {
            return GenerateImage(InputFile, deletePDF, filename, "-dSAFER -dBATCH -dNOPAUSE -r300 -sDEVICE=jpeg -dGraphicsAlphaBits=4");
        }
        /// <summary>
        /// Builds the page-numbered name the image tool needs. C:\out\a.pdf loses its extension and
        /// has "pdf" appended, giving C:\out\apdf%d.jpg, where %d becomes each page number.
        /// </summary>
        IList<string> GenerateImage(string InputFile, bool deletePDF, string filename, string Arguments)
        {
            IList<string> images = new List<string>();
            // gs 要求檔名需 [*]%d[*]
            string ResultImageFileName = filename;
            string ResultImageFileNameNoExt = getFileNameNoExtendtion(ResultImageFileName);
            System.IO.FileInfo fiRF = new System.IO.FileInfo(ResultImageFileName);
            // 組合檔名
            ResultImageFileName = ResultImageFileNameNoExt
                                + fiRF.Extension.Replace(".", "");

            ResultImageFileName += "%d.jpg";
            ProcessJob(InputFile, false, ResultImageFileName, Arguments);
            return images;
        }
        /// <summary>
        /// Runs gswin32c.exe hidden from a fixed install folder, with both paths quoted, and blocks
        /// until it exits.
        /// </summary>
        private IList<string> ProcessJob(string InputFile, bool deletePDF, string filename, string Arguments)
        {
            string GSPath = @"C:\Program Files (x86)\gs\gs9.00\bin";
            IList<string> internalResults = new List<string>();

            ProcessStartInfo si = new ProcessStartInfo()
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = GSPath,
                Arguments = Arguments + " -sOutputFile=" + '"' + filename + '"' + "  " + '"' + InputFile + '"',
                FileName = "gswin32c.exe"
            };


            Process sp = new Process();
            sp.StartInfo = si;
            sp.Start();
            sp.WaitForExit(int.MaxValue);
            sp.Close();

            return internalResults;
        }

        /// <summary>
        /// Cuts at the last dot; a name with no dot gives -1 and Substring throws.
        /// </summary>
        public string getFileNameNoExtendtion(string fileName)
        {
            int end = fileName.LastIndexOf('.');
            return fileName.Substring(0, end);
        }

    }
    public class Util
    {
        /// <summary>
        /// Enumerates printers through WMI and makes the first exact name match the default. If no
        /// name matches, nothing changes and no error is raised.
        /// </summary>
        public static void setDefaultPrinter(string printerName)
        {

            ManagementObjectCollection mol;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_Printer");
            mol = mos.Get();
            foreach (ManagementObject mo in mol)
            {
                if (mo["Name"].ToString() == printerName)
                {
                    mo.InvokeMethod("SetDefaultPrinter", null);
                    break;
                }
            }
        }
        /// <summary>
        /// Returns the name of the last default printer found, or "" if WMI reports none.
        /// </summary>
        public static string getDefaultPrinter()
        {
            string defaultPrint = "";
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_Printer Where Default = True");
            foreach (ManagementObject mo in mos.Get())
            {
                defaultPrint = mo["Name"].ToString();
            }
            return defaultPrint;
        }
        /// <summary>
        /// Returns the text before the last separator; a path without one makes Substring throw.
        /// </summary>
        public static string getSourceFileDir(string fileName)
        {
            int lastSeparator = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            return fileName.Substring(0, lastSeparator);
        }
        /// <summary>
        /// Always yields a .pdf name in the source's folder, e.g. C:\in\a.doc gives C:\in\a.pdf.
        /// </summary>
        public static string getOutputFileName(string fileName, CommandLineOptions opt)
        {
            string extOutputFile;
            if ((opt.format.ToLower().IndexOf("pdf") != -1) || (opt.format == ""))
                extOutputFile = ".pdf";
            else
                extOutputFile = ".pdf";

            string outputFileName = Path.GetDirectoryName(fileName) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + extOutputFile;

            return outputFileName;
        }
        /// <summary>
        /// Kills every process with this name; an exception ends the loop and is ignored.
        /// </summary>
        public static void KillAllProcesses(string name)
        {
            try
            {
                Process[] workers = Process.GetProcessesByName(name);
                foreach (Process worker in workers)
                {
                    worker.Kill();

                }
            }
            catch
            {
            }
        }
        public static string logFile = "";
        /// <summary>
        /// Always writes to the console. When a log path is set, it opens, appends and closes the
        /// file on each call, so the file is not held open between writes.
        /// </summary>
        public static void log(String str)
        {
            Console.WriteLine(str);
            if (Util.logFile != "")
            {
                try
                {
                    System.IO.StreamWriter sw = new StreamWriter(logFile, true);
                    sw.WriteLine(str);
                    sw.Close();
                }
                catch
                {
                    Console.WriteLine("無法寫入記錄檔，請檢查路徑或是否有程式已開啟該檔");
                }
            }
        }
        public static string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            return Regex.Replace(strIn, @"[^\w\:.@-\\()-_ {}\[\]$#@!~%]", "");
        }

        /// <summary>
        /// Order matters. It parses first; bad input prints usage (unless help was already shown)
        /// and exits with 1, while a help request exits with 0. Then it clamps the timeout and
        /// truncates the log file, turning logging off if that fails. Last it resolves the source
        /// to a full path before setting output, because the output setter depends on isDirectory.
        /// </summary>
        public static CommandLineOptions handleOption(String[] args, string headingInfo, string formatExtension, string toolName)
        {
            CommandLineOptions ops = new CommandLineOptions();
            CommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));
            ops.headingInfo = headingInfo;
            ops.formatExtension = formatExtension;
            ops.toolName = toolName;
            if (!parser.ParseArguments(args, ops))
            {
                if (!ops.showHelp)
                    Console.Write(ops.GetUsage());
                Environment.Exit(1);
            }
            if (ops.showHelp) Environment.Exit(0);
            if (ops.timeout < 15)
            {
                ops.timeout = 15;
                Console.Write("逾時秒數不得低於15，使用預設值15");
            }
            logFile = ops.logFile;
            if (logFile != "")
            {
                try
                {
                    FileStream f = File.Create(logFile);
                    f.Close();
                }
                catch
                {
                    Console.Write("無法寫入記錄檔" + logFile);
                    logFile = ops.logFile = "";
                }
            }
            if (ops.Items.Count < 1)
            {
                log("未指定來源檔案");
                Console.Write(ops.GetUsage());
                Environment.Exit(0);
            }
            else
            {
                // The file check runs before the directory check; a path that is neither leaves
                // source empty, and the run exits below.
                if (File.Exists(ops.Items[0])) ops.source = new FileInfo(ops.Items[0]).FullName;
                if (Directory.Exists(ops.Items[0])) ops.source = new DirectoryInfo(ops.Items[0]).FullName;
                if (ops.source == "")
                {
                    log("指定來源檔案或目錄不存在");
                    Console.Write(ops.GetUsage());
                    Environment.Exit(0);
                }
                if (ops.Items.Count > 1)
                {
                    ops.output = ops.Items[1];
                }
                else
                    ops.output = "";


            }
            return ops;
        }
    }

}
