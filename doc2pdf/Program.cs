/*
 * Entry point: parses the arguments into CommandLineOptions and stops on a parse error or a help
 * request. It then prepares the log file, resolves the source and output paths and hands the work
 * to TransformManager. The conversion continues on other threads, so Main polls AllDone every 250
 * ms and returns only after the manager has finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using CommandLine;
using CommandLine.Text;
using Microsoft.Office.Interop.Word;
using VBWord;

namespace doc2pdf
{
    class Program
    {
        public static readonly HeadingInfo _headingInfo = new HeadingInfo("  doc2pdf - 將DOC、DOCX格式檔案轉置為PDF或PDF/A格式檔案,版本:1.0.0.1", "");

        static void Main(string[] args)
        {

            CommandLineOptions opt = new CommandLineOptions();

            ICommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));
            // Unparsable arguments give exit code 1. Usage is printed here only when GetUsage has
            // not already run.
            if (!parser.ParseArguments(args, opt))
            {
                if (!opt.showHelp)
                {
                    Console.Write(opt.GetUsage());
                }
                Environment.Exit(1);
            }

            if (opt.showHelp)
            {
                Environment.Exit(0);
            }

            if (opt.timeout < 15)
            {
                Console.Write("逾時秒數不得低於15");
            }


            //文字檔
            Util.logFile = opt.logFile;
            if (Util.logFile != "")
            {
                try
                {
                    // Creating the file truncates an existing log, so each run starts with an
                    // empty one. If it cannot be created, the program ends before any conversion.
                    FileStream fs = File.Create(Util.logFile);
                    fs.Close();
                }
                catch
                {
                    Console.Write("無法寫入記錄檔" + Util.logFile);
                    Environment.Exit(0);
                }
            }

            if (opt.Items.Count < 1)
            {
                Util.log("未指定來源檔案");
                Console.Write(opt.GetUsage());
                Environment.Exit(0);
            }
            else
            {
                // Both checks turn the path into a full path. If neither matches, source stays
                // empty, and the next check uses that as the not-found signal.
                if (File.Exists(opt.Items[0]))
                {
                    opt.source = (new FileInfo(opt.Items[0])).FullName;
                }

                if (Directory.Exists(opt.Items[0]))
                {
                    opt.source = (new DirectoryInfo(opt.Items[0])).FullName;
                }

                if (opt.source == "")
                {
                    Util.log("指定來源檔案或目錄不存在");
                    Console.Write(opt.GetUsage());
                    Environment.Exit(0);
                }

                //轉置後檔案或目錄
                if (opt.Items.Count > 1)
                {
                    opt.output = opt.Items[1];
                }
                else
                {
                    opt.output = "";
                }

            }

            if (opt.verbose)
            {
                Console.WriteLine("記錄檔：" + opt.logFile);
            }

            TransformManager tm = new TransformManager(opt);
            tm.performTransform();

            while (!tm.AllDone) { Thread.Sleep(250); }
        }
    }
}
