/*
 * Starts the PDFCreator COM object with ready and error handlers, lets its printer run, and starts
 * a one-second repeating timer that calls timer_Elapsed.
 */
using System.Timers;
using PDFCreator;
namespace Transform
{
    public partial class TransformManager
    {
        void init()
        {
            _pdfCreator = new clsPDFCreator();
            _pdfCreator.eReady += _pdfCreator_eReady;
            _pdfCreator.eError += _pdfCreator_eError;
            _pdfCreator.cStart();
            _pdfCreator.cPrinterStop = false;
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Enabled = true;
        }
    }
}
