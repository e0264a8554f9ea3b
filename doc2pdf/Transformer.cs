/*
 * Converts one document to PDF or PDF/A by printing it through the PDF printer, with the target
 * path set in the printer's autosave options. TransformManager sets sourceFile, outputFile,
 * option, _tempSourceFile and _pdfCreator, then starts printToPDF on a worker thread. printToPDF
 * calls preparePrinterOption and waits on isWordClosed, then prints the temporary copy from Word.
 * printToJpg and WdlProcess are separate print paths: one for image output, one for a document
 * type opened by a registered program.
 */
using System;
using System.Threading;
using System.Diagnostics;
using PDFCreator;
using VBWord;
using Microsoft.Office.Interop.Word;
using System.IO;
using Microsoft.Win32;

namespace doc2pdf
{

    class Transformer
    {
        public clsPDFCreator _pdfCreator;

        public string sourceFile = "";
        public string outputFile = "";
        public string option = "";
        public string _tempSourceFile="";

        public Process p=null;

        /// <summary>
        /// These values are cast directly into the printer's AutosaveFormat setting.
        /// </summary>
        enum Format
        {
            JPEG = 2,
            PDF = 0,//Default
            PDFA = 9
        }


        public Transformer()
        {
        }

        //PDFCreator Option
        private clsPDFCreatorOptions preparePrinterOption(Format outputFormat)
        {
            clsPDFCreatorOptions opt = _pdfCreator.cOptions;
            opt.UseAutosave = 1;
            opt.UseAutosaveDirectory = 1;
            // Autosave writes into the output file's directory without asking where to save; the
            // caller sets the file name.
            opt.AutosaveDirectory = Path.GetDirectoryName(outputFile);
            opt.AutosaveStartStandardProgram = 0;
            opt.AllowSpecialGSCharsInFilenames = 0;
            opt.AutosaveFormat = (int)outputFormat;

            if (outputFormat == Format.JPEG)
            {
                opt.PDFCompressionColorCompressionChoice = 5;
                opt.JPEGResolution = 300;
            }

            if (outputFormat == Format.PDF)
            {
                opt.PDFCompressionColorCompressionChoice = 5;
            }

            return opt;
        }

        public void printToPDF()
        {
            clsPDFCreatorOptions opt;

            // Only "pdf", in any letter case, gives plain PDF. Every other value, including the
            // empty default, gives PDF/A.
            if (option.ToLower() == "pdf")
            {
                opt = preparePrinterOption(Format.PDF);
            }
            else
            {
                opt = preparePrinterOption(Format.PDFA);//Default PDF/A
            }

            // The name is stored without its extension. For C:\out\b.pdf, the printer saves b,
            // plus the extension of the chosen format, in C:\out.
            opt.AutosaveFilename = Path.GetFileNameWithoutExtension(outputFile);
            _pdfCreator.cOptions = opt;

            string printerName = "PDFCreator";

            Util.log("=============================================");
            Util.log("開始轉置：" + sourceFile + " => " + outputFile);

            if (Path.GetExtension(sourceFile).ToLower().Equals(".doc") || Path.GetExtension(sourceFile).ToLower().Equals(".docx"))
            {
                var w = new VBWord.VBWord();
                w.MoveObject(_tempSourceFile);
                w.Quit();

                // Waits while a ~$ lock file matching the temporary copy still exists, so that
                // Word does not open a file that is still held open.
                while (isWordClosed(_tempSourceFile)) { Thread.Sleep(200); }

                _pdfCreator.cVisible = false;

                try
                {
                    Microsoft.Office.Interop.Word.Application oWD = new Microsoft.Office.Interop.Word.ApplicationClass();
                    oWD.ActivePrinter = printerName;
                    object oMissing = System.Reflection.Missing.Value;
                    object oFalse = false;
                    object oFile = _tempSourceFile;
                    oWD.Visible = false;

                    Microsoft.Office.Interop.Word._Document oDoc = oWD.Documents.Open(ref oFile, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    Console.WriteLine("Printing PDF Document");
                    // Background printing is off, so PrintOut returns only after the job has been
                    // handed to the printer, and Quit does not cut it short.
                    oDoc.PrintOut(ref oFalse, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    oWD.Quit(ref oFalse, ref oMissing, ref oMissing);
                    }
                catch (Exception)
                {
                }
            }

        }

        private Boolean isWordClosed(string fileName)
        {
            string tmpFileName;

            //~$1000514_3.docx
            string[] files = Directory.GetFiles(Path.GetDirectoryName(_tempSourceFile), "~$*.*");

            for (int i = 0; i < files.Length; i++)
            {
                tmpFileName = files[i];

                // Strips ~$ and tests whether the rest appears in the temporary file's name. For
                // example, ~$12345.doc gives 12345.doc, which is found in 9912345.doc, so the
                // result is true.
                if (Path.GetFileName(_tempSourceFile).IndexOf(Path.GetFileName(tmpFileName).Replace("~$","")) != -1)
                {
                    return true;
                }
            }

            return false;
        }

        private void printToJpg(string sourceFile, string outputFile, int serail)
        {
            clsPDFCreatorOptions opt = preparePrinterOption(Format.JPEG);

            // The serial keeps outputs apart: output b.pdf with serial 3 is saved as b3.
            opt.AutosaveFilename = Path.GetFileNameWithoutExtension(outputFile) + serail.ToString();
            _pdfCreator.cOptions = opt;

            var w = new VBWord.VBWord();
            w.MoveObject(sourceFile);

            _pdfCreator.cPrintFile(sourceFile);

            w.Quit();
        }

        public void WdlProcess(string wdlFile)
        {
            RegistryKey subkey = Registry.ClassesRoot.OpenSubKey(@"DynaDoc.Document\shell\open\command");
            string command = (string)subkey.GetValue("");

            try
            {
                p = new System.Diagnostics.Process();
                // The registered open command ends with a %1 placeholder. Removing it leaves the
                // program path, and the file is passed as the argument instead.
                p.StartInfo.FileName = command.Replace(" %1", "");
                p.StartInfo.Arguments = wdlFile;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                p.WaitForInputIdle();

                // Once the program is idle, a Ctrl+P and an Enter keystroke go to whichever window
                // has focus. The program then has up to 5000 ms to exit before its main window is
                // closed.
                System.Windows.Forms.SendKeys.SendWait("^p");
                System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                p.WaitForExit(5000);
                p.CloseMainWindow();
                p.Close();
                p.Dispose();
                p = null;
            }
            catch (Exception)
            {
            }
        }

    }
}
