/*
 * Converts a Word document to PDF, PDF/A or JPEG by printing it to a PDFCreator printer.
 * printToPDF picks printer options from the option string, copies the source to a temp file and
 * runs VBWord on the copy. It waits while isWordClosed finds a matching lock file, then opens the
 * copy in Word through NetOffice and prints it.
 */
using System;
using Transform ;
using PDFCreator;
using VBWord;
using System.IO;
using System.Threading;
using NetOffice;
using LateBindingApi.Core;
using NetOffice.WordApi;

namespace doc2pdf
{
    class DOCTransformer : Transformer
    {
        public override void printToPDF()
        {
            clsPDFCreatorOptions printerOptions=null  ;
            if (this.option.ToLower()=="pdf")  printerOptions = preparePrinterOption (Format.PDF);
            if (this.option.ToLower()=="" || this.option.ToLower()=="pdfa") printerOptions = preparePrinterOption (Format.PDFA);
            if (this.option.ToLower()=="jpg") printerOptions = preparePrinterOption (Format.JPEG);
            // An option other than pdf, pdfa, jpg or empty leaves printerOptions null, so this
            // line throws.
            printerOptions.AutosaveFilename = Path.GetFileNameWithoutExtension(outputFile);
            _pdfCreator.cOptions=printerOptions;
            File.Copy(sourceFile, _tempSourceFile);
            Util.log ("=============================================");
            Util.log ("開始轉置：" + sourceFile + " => " + outputFile) ;
            VBWord.VBWord vbWord=new VBWord.VBWord();
            vbWord.MoveObject(_tempSourceFile);
            vbWord.Quit();
            // Polls every 200 ms for as long as a matching lock file exists.
            while (isWordClosed (_tempSourceFile)){
					Thread.Sleep(200);
            }
            Factory.Initialize();
            NetOffice.WordApi.Application application = new NetOffice.WordApi.Application ();
            // Suppresses Word dialogs so that Open and PrintOut don't wait for input.
            application.DisplayAlerts=NetOffice.WordApi.Enums.WdAlertLevel.wdAlertsNone;
            try
            {
                Document document = application.Documents.Open(_tempSourceFile);

                document.PrintOut ();
            }
            finally
            {
                // Runs even if Open or PrintOut throws, so the Word instance is shut down either
                // way.
                application.Quit ();
                application.Dispose ();
            }
        }

        private bool isWordClosed(string fileName)
        {
            //Here if the file is not closed than the file name 
            // will be prefixed with ~$ and will be hidden.
            // lets test that first
            string [] files=Directory.GetFiles(Path.GetDirectoryName(_tempSourceFile),"~$*.*");
            for(int  i=0;i<files.Length;i++)
            {
                // For example, the lock file "~$a.doc" becomes "a.doc", which is then searched for
                // inside the temp file's name.
                if(Path.GetFileName(_tempSourceFile).IndexOf(Path.GetFileName(files[i]).Replace("~$",""))!=-1)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
