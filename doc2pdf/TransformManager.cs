/*
 * Drives a batch of document-to-PDF conversions through the PDF printer, one file at a time. The
 * constructor switches the system default printer to the PDF printer. performTransform builds the
 * file list and starts the first file with executeThread, which copies the source to a temporary
 * file and prints it on a worker thread while a timer watches. Each file ends either in
 * _pdfCreator_eReady or in timer_Elapsed, when the index has not moved since the timer was armed;
 * both delete the temporary copy and advance _currentFileIndex. Once _done is set, the next tick
 * waits for the print queue to empty and calls finalize, which restores the printer and sets
 * AllDone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.IO;
using System.Runtime.InteropServices;
using PDFCreator;

namespace doc2pdf
{
    partial class TransformManager
    {
        private clsPDFCreator _pdfCreator;
        private clsPDFCreatorError _pdfCreatorError;
        private string _defaultPrinterName = "";
        private CommandLineOptions _opt;
        private string[] _allFiles = new string[0];
        private int _currentFileIndex = 0;
        private Boolean _done = false;
        private Boolean _allDone = false;
        private string _tempSourceFile = "";
        /// <summary>
        /// Index of the file that was current when the timer was last armed. timer_Elapsed compares
        /// it with _currentFileIndex to tell a stalled file from one that has already moved on.
        /// </summary>
        private int _timerStartIndex = 0;
        private Transformer tr;
        private System.Timers.Timer timer;
        private Thread t;

        /// <summary>
        /// Temporary copies that could not be deleted right away; fileDeleteError tries them again
        /// during finalize.
        /// </summary>
        List<string> fileDeleteErrorList = new List<string>();

        public TransformManager(CommandLineOptions opt)
        {
            Util.KillAllProcesses("PDFCreator");

            // The current default is saved so that finalize can restore it after the batch.
            _defaultPrinterName = Util.getDefaultPrinter();
            _opt = opt;

            if (_opt.verbose)
            {
                Util.log("將預設印表機由【" + _defaultPrinterName + "】改為【" + opt.pdfCreatorPrinterName + "】");
            }

            Util.setDefaultPrinter(opt.pdfCreatorPrinterName);

            tr = new Transformer();
        }

        public Boolean Done
        {
            get { return _done; }
        }

        public Boolean AllDone
        {
            get { return _allDone; }
        }

        public void performTransform()
        {
            this.init();
            
            if (_allFiles.Length == 0)
            {
                if (_opt.isDirectory)
                {
                    processDirectory(_opt.source);
                }
                else
                {
                    _allFiles = new string[] { _opt.source };
                }
            }

            if (_allFiles.Length > 0)
            {
                this.executeThread();
            }
            else
            {
                if (_opt.verbose)
                {
                    Util.log("無檔案");
                }
                _done=true;
            }
        }

        private void executeThread()
        {
            // The timer is stopped while the next file is set up, so a tick cannot judge the new
            // file against the old index.
            timer.Enabled = false;

            tr.sourceFile = _allFiles[_currentFileIndex];
            tr.option = _opt.format;

            if (_opt.isDirectory)
            {
                if (_opt.output == "")
                {
                    tr.outputFile = Util.getOutputFileName(tr.sourceFile);
                }
                else
                {
                    // Mirrors the source tree under the output directory. For C:\in\a\b.doc with
                    // source C:\in and output C:\out, removing C:\in from C:\in\a leaves \a. The
                    // PDF therefore becomes b.pdf in subdirectory a of C:\out, which is created if
                    // needed.
                    string outputSubDir = _opt.output + System.IO.Path.DirectorySeparatorChar + Util.getSourceFileDir(tr.sourceFile).Replace(_opt.source, "");

                    if (!System.IO.Directory.Exists(outputSubDir))
                    {
                        System.IO.Directory.CreateDirectory(outputSubDir);
                    }
                    tr.outputFile = Util.getOutputFileName(outputSubDir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(tr.sourceFile));
                }
            }
            else
            {
                tr.outputFile = _opt.output=="" ? Util.getOutputFileName(tr.sourceFile) : _opt.output;
            }

            do {
                // The temporary copy sits beside the source and is named by the current tick count
                // plus the source extension. The loop retries until the name is unused, so the
                // copy never overwrites an existing file.
                _tempSourceFile = System.IO.Path.GetDirectoryName(tr.sourceFile) + System.IO.Path.DirectorySeparatorChar + DateTime.Now.Ticks.ToString() + System.IO.Path.GetExtension(tr.sourceFile);
            } while (System.IO.File.Exists(_tempSourceFile));

            //複製一個暫存檔案
            System.IO.File.Copy(tr.sourceFile, _tempSourceFile);

            tr._tempSourceFile = _tempSourceFile;
            tr._pdfCreator = _pdfCreator;
            t = new Thread(new ThreadStart(tr.printToPDF));
            t.Start();

            timer.Enabled = true;
            if (_opt.verbose) Util.log("timer_Enabled" + DateTime.Now.ToString("mm:ss"));
            // Recorded after the timer is enabled. If the next tick still sees this index, the
            // file is treated as timed out.
            _timerStartIndex = _currentFileIndex;
        }

        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_opt.verbose) Util.log("timer_Elapsed" + DateTime.Now.ToString("mm:ss"));
            if (_done)
            {
                int printJobs;
                // Spins until the PDF printer reports no queued jobs, so finalize does not close
                // it while the last file is still being written.
                do
                {
                    printJobs = _pdfCreator.cCountOfPrintjobs;

                } while (printJobs >= 1);

                this.finalize();

            }
            else
            {
                //timer一次只能轉置一份檔案，沒有_done表示超時
                if (_currentFileIndex == _timerStartIndex)
                {
                    Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置失敗");
                    Util.KillAllProcesses("WINWORD");

                    if (_opt.verbose) Util.log("準備刪除暫存檔案" + _tempSourceFile);
                    //刪除暫存檔案
                    try
                    {
                        if (System.IO.File.Exists(_tempSourceFile))
                        {
                            System.IO.File.Delete(_tempSourceFile);
                        }
                    }
                    catch (Exception ee)
                    {
                        Util.log(ee.Message);
                        fileDeleteErrorList.Add(_tempSourceFile);
                    }

                    if (_opt.verbose) Util.log("已刪除暫存檔案" + _tempSourceFile);

                    //下個檔案開始轉換
                    if (_currentFileIndex < _allFiles.Length - 1)
                    {
                        _currentFileIndex++;
                        executeThread();
                    }
                    else
                        _done = true;
                }

            }
        }

        //finalize
        private void finalize()
        {
            timer.Enabled = false;
            timer.Close();
            timer.Dispose();

            //回復預設印表機
            Util.setDefaultPrinter(_defaultPrinterName);
            if (_opt.verbose) Util.log("還原預設印表機：" + _defaultPrinterName);

            Util.log(" ");
            Util.log("所有轉置工作完成");

            // The COM object is closed and released, and the collection calls run so that its
            // wrapper is finalized before the program exits.
            _pdfCreator.cClose();
            _pdfCreator = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();

            fileDeleteError();

            // Set last, so that Main's polling loop ends only after the printer is restored and
            // leftover copies are cleaned up.
            _allDone = true;//完成工作

        }

        //PDFCreator event
        private void _pdfCreator_eReady()
        {
            
            if (_opt.verbose)
            {
                Util.log("檔案【" + _allFiles[_currentFileIndex] + "】轉置完成，進度： " + (_currentFileIndex + 1).ToString() + "/" + (_allFiles.Length).ToString());
                Util.log(" ");
            }

            //刪除暫存檔案
            if (System.IO.File.Exists(_tempSourceFile))
            {

                if (_opt.verbose) Util.log("準備刪除暫存檔案" + _tempSourceFile);
                //刪除暫存檔案
                
                try
                {
                    if (System.IO.File.Exists(_tempSourceFile))
                    {
                        System.IO.File.Delete(_tempSourceFile);
                    }
                }
                catch (Exception e)
                {
                    Util.log(e.Message);
                    fileDeleteErrorList.Add(_tempSourceFile);
                }
                
                if (_opt.verbose) Util.log("已刪除暫存檔案" + _tempSourceFile);
            }

            //下個檔案開始轉換
            if (_currentFileIndex < _allFiles.Length - 1)
            {
                if (_opt.verbose) Util.log("準備下一個檔案");
                _currentFileIndex++;
                executeThread();
            }
            else
                _done = true;//轉換完

        }

        private void _pdfCreator_eError()
        {
            _pdfCreatorError = _pdfCreator.cError;
            Util.log("發生錯誤：" + _pdfCreatorError.Description);
        }

        private void processDirectory(string srcDir)
        {
            // Files in each directory are added before its subdirectories are searched. On
            // Windows, a three-letter extension pattern such as *.doc also matches longer
            // extensions such as .docx.
            string[] files = Directory.GetFiles(srcDir, "*.doc");
            _allFiles = _allFiles.Concat(files).ToArray(); //Concat arrays to one

            string[] subDirs = Directory.GetDirectories(srcDir);
            foreach (string subDir in subDirs)
                processDirectory(subDir);

        }

        public void fileDeleteError()
        {
            if (fileDeleteErrorList.Count > 0)
            {
                for (int i = 0; i < fileDeleteErrorList.Count; i++)
                {
                    if (_opt.verbose) Util.log("準備刪除暫存檔案" + fileDeleteErrorList[i]);

                    if (System.IO.File.Exists(fileDeleteErrorList[i]))
                    {
                        //刪除暫存檔案
                        try
                        {
                            if (System.IO.File.Exists(fileDeleteErrorList[i]))
                            {
                                System.IO.File.Delete(fileDeleteErrorList[i]);
                            }
                        }
                        catch (Exception e)
                        {
                            Util.log(e.Message);
                        }
                    }

                    if (_opt.verbose) Util.log("已刪除暫存檔案" + fileDeleteErrorList[i]);
                }

                Util.log("暫存檔案刪除完成");
            }

        }

    }

}
