/*
 * Static helpers shared by the converter. They switch and read the Windows default printer through
 * WMI Win32_Printer, derive directory and output file names from paths, end processes by name, and
 * log messages. log writes to the console and, when logFile is non-empty, appends to that file,
 * which Main sets and truncates before any logging.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.IO;

namespace doc2pdf
{
    class Util
    {
        public static string logFile = "";

        //設定為預設印表機
        public static void setDefaultPrinter(string printerName)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Printer"))
            {
                using (ManagementObjectCollection printers = searcher.Get())
                {
                    foreach (ManagementObject printer in printers)
                    {
                        // The first printer whose name matches exactly becomes the default. If
                        // none matches, the default is left as it was.
                        if (printer["Name"].ToString() == printerName)
                        {
                            printer.InvokeMethod("SetDefaultPrinter", null);
                            break;
                        }
                    }
                }
            }
        }

        //取得預設印表機
        public static string getDefaultPrinter()
        {
            string printerName = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Printer Where Default = True");

            using (ManagementObjectCollection printers = searcher.Get())
            {
                foreach (ManagementObject printer in printers)
                {
                    // If several printers report as default, the last one wins; if none does, the
                    // result is an empty string.
                    printerName = printer["Name"].ToString();
                }
            }

            return printerName;
        }

        //取得來源檔案所在目錄名稱
        public static string getSourceFileDir(string fileName)
        {
            // Returns everything before the last separator, so C:\in\a\b.doc gives C:\in\a. The
            // name must contain a separator, because an index of -1 makes Substring throw.
            int lastSeparator = fileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            return fileName.Substring(0, lastSeparator);

        }

        //取得轉置後PDF檔名稱
        public static string getOutputFileName(string fileName)
        {
            // Keeps the directory and swaps the extension: C:\in\a\b.docx gives C:\in\a\b.pdf.
            return System.IO.Path.GetDirectoryName(fileName) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".pdf";
        }

        //終止正在執行之應用程式
        public static void KillAllProcesses(string name)
        {
            // A failure on one process ends the loop, so later processes with the same name keep
            // running.
            try
            {
                Process[] processes = System.Diagnostics.Process.GetProcessesByName(name);
                foreach (var process in processes)
                    process.Kill();
            }
            catch
            {
            }
        }


        public static void log(string str)
        {
            Console.WriteLine(str);
            if (logFile != "")
            {
                // The file is reopened in append mode for each line, so each entry is on disk even
                // if the program is killed mid-run.
                StreamWriter sw = new StreamWriter(logFile, true);
                sw.WriteLine(str);
                sw.Close();
            }
        }

        public static string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            return System.Text.RegularExpressions.Regex.Replace(strIn, @"[^\w\:.@-\\()-_ {}\[\]$#@!~%]", "");
        }

    }
}
