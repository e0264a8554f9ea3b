/*
 * Starts the PDFCreator COM object with ready and error handlers, lets its printer run, and starts
 * a repeating timeout timer that calls timer_Elapsed.
 */
using System;
using System.Timers;
using PDFCreator;

namespace doc2pdf
{
    partial class TransformManager
    {
        //啟動PDFCreator與逾時timer
        private void init()
        {
            _pdfCreator = new clsPDFCreator();
            _pdfCreator.eReady += new __clsPDFCreator_eReadyEventHandler(_pdfCreator_eReady);
            _pdfCreator.eError += new __clsPDFCreator_eErrorEventHandler(_pdfCreator_eError);
            _pdfCreator.cStart();
            _pdfCreator.cPrinterStop = false;

            // The interval is in milliseconds, so a timeout of 5 gives 5000, and a timeout of 0
            // makes the Timer constructor throw.
            timer = new System.Timers.Timer(_opt.timeout * 1000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
        }
    }
}
