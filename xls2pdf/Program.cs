/*
 * Console entry point. It parses the arguments into CommandLineOptions, then overrides the
 * heading, the extension and the tool name. It hands the options and an XLSTransformer to
 * TransformManager and starts the transform. It then polls Finalized every 250 ms so that Main
 * does not return before the manager reports the work finished.
 */
using System;
using Transform;
using System.Threading;

namespace xls2pdf
{
    class Program
    {
        static void Main(string[] args)
        {
            #region 選項處理
            // 將需要的參數設妥, 啟動轉換程序
            // ------------------------------
            CommandLineOptions options = Util.handleOption(args,
                "  xls2pdf - 將XLS格式文件轉置為PDF或PDF/A格式文件,版本:1.0.0.1",
                "xls",
                "xls2pdf");
            // -------------------------------
            #endregion
            options.headingInfo = "  xls2pdf - 將XLS格式檔案轉置為PDF格式檔案,版本:1.0.0.1";
            // -------------------------------
            options.formatExtension = "xlsx";
            options.toolName = "xls2pdf";

            TransformManager transformManager;
            // The log file path is printed only when verbose output is on.
            if (options.verbose) Console.WriteLine("記錄檔：" + options.logFile);

            transformManager =
                new TransformManager(options, new XLSTransformer());

            transformManager.performTransform();

            // 等待任務完整
            // ------------
            while (!transformManager.Finalized)
                Thread.Sleep(250);
            // -------------
        }
    }
}
