using System;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using PDFCreator;
using System.IO;
using NetOffice;
using System.Threading;
using LateBindingApi.Core;
using Transform;

namespace xls2pdf
{
    public class XLSTransformer : Transformer
    {

        public override void printToPDF()
        {
            
            clsPDFCreatorOptions cOption = null;
            // option must be "pdf", "pdfa", "jpg" or empty, in any case. Any other value leaves
            // cOption null, and setting AutosaveFilename then throws.
            if (option.ToLower() == "pdf")
            {
                cOption = preparePrinterOption(Format.PDF);
            }

            if (option.ToLower() == "" || option.ToLower() == "pdfa")
            {
                cOption = preparePrinterOption(Format.PDFA);
            }

            if (option.ToLower() == "jpg")
            {
                cOption = preparePrinterOption(Format.JPEG);
            }

            cOption.AutosaveFilename = Path.GetFileNameWithoutExtension(outputFile);

            if (option.ToLower() == "jpg")
            {
                FileInfo fileinfo = new FileInfo(sourceFile);
                // With source "q.xlsx" and output "out.pdf", this gives "outxlsx.JPG".
                // OnePagePerFile makes each page its own image.
                cOption.AutosaveFilename = cOption.AutosaveFilename + fileinfo.Extension.Replace(".", "") + ".JPG";
                cOption.OnePagePerFile = 1;
            }
            
            _pdfCreator.cOptions = cOption;


            // Excel opens this copy, not the source. File.Copy throws if _tempSourceFile already
            // exists.
            File.Copy(sourceFile, _tempSourceFile);
            Util.log("=============================================");
            Util.log("開始轉置：" + sourceFile + " => " + outputFile);
            // cPrinterStop stays true while sheets are printed and combined. It is set back to
            // false only at the end.
            _pdfCreator.cPrinterStop = true;
            

            LateBindingApi.Core.Factory.Initialize();
            Application excel = new Application();

            // With no alerts, a dialog cannot stall the hidden Excel instance.
            excel.DisplayAlerts = false;
            excel.Visible = false;

            Workbook book = excel.Workbooks.Open(_tempSourceFile);
            Range range = null;
            int worksheetCount = book.Worksheets.Count;
            
            for (int i = 0; i < worksheetCount; i++)
            {
                try
                {

                    // Worksheets and Shapes are 1-based collections, hence i + 1 and j starting at
                    // 1.
                    Worksheet sheet = (Worksheet)book.Worksheets[i + 1];
                    sheet.Select(false);

                    range = sheet.UsedRange;

                    int row = 0;
                    int column = 0;
                    int columnWidth = 0;
                    int rowHeight = 0;
                    // If measuring fails, for example on an empty sheet, width and height stay 0
                    // and shapes alone decide the paper.
                    try
                    {
                        column = range.Rows.Columns.Count;
                        row = range.Rows.Rows.Count;
                        // Width is taken across the first row of the used columns, and height down
                        // the first column of the used rows.
                        columnWidth = (int)float.Parse(sheet.get_Range(sheet.Cells[1, 1], sheet.Cells[1, column]).Width.ToString());
                        rowHeight = (int)float.Parse(sheet.get_Range(sheet.Cells[1, 1], sheet.Cells[row, 1]).Height.ToString());

                    }
                    catch (Exception ex)
                    { 
                        
                    }

                    int shapeCount = sheet.Shapes.Count;
                    int tmpRight = 0;
                    int tmpBottom = 0;
                    for (int j = 1; j <= shapeCount; j++)
                    {
                        Shape shape = sheet.Shapes[j];
                        // Keeps the furthest right and bottom edges of any shape. With no shapes,
                        // both stay 0.
                        int tmpR = (int)shape.Left + (int)shape.Width;
                        int tmpB = (int)shape.Top + (int)shape.Height;

                        if (tmpR > tmpRight)
                        {
                            tmpRight = tmpR;
                        }

                        if (tmpB > tmpBottom)
                        {
                            tmpBottom = tmpB;
                        }
                    }

                    //表格寬度跟Shape的寬度，取最大的
                    if (columnWidth > tmpRight)
                        tmpRight = columnWidth;

                    //表格高度跟Shape的高度，取最大的
                    if (rowHeight > tmpBottom)
                        tmpBottom = rowHeight;

                    //設定適當紙張
                    if (tmpRight <= 486)
                    {
                        // Example: width 600 and height 400 give A4 landscape, while width 600 and
                        // height 700 give A3 portrait. Any width above 756 gives A3 landscape in
                        // both remaining branches.
                        sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA4;
                        sheet.PageSetup.Orientation = XlPageOrientation.xlPortrait;
                    }
                    else if (tmpRight <= 756)
                    {
                        if (tmpBottom <= 512)
                        {
                            sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA4;
                            sheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
                        }
                        else
                        {
                            sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA3;
                            sheet.PageSetup.Orientation = XlPageOrientation.xlPortrait;
                        }
                    }
                    else if (tmpRight <= 1134)
                    {
                        sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA3;
                        sheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
                    }
                    else
                    {
                        sheet.PageSetup.PaperSize = XlPaperSize.xlPaperA3;
                        sheet.PageSetup.Orientation = XlPageOrientation.xlLandscape;
                    }

                    sheet.PrintOut();

                    // The timeout is restarted after each sheet, so a large workbook is not cut
                    // off partway.
                    transformManager.resetTimeOut();

                    Thread.Sleep(250); //暫停以避免PDF檔同名
                }
                catch (Exception ex)
                {  //依常理，這行不應該被執行的
                    Util.log("工作表【" + (i + 1) + "】轉置失敗：" + ex.Message);
                }
            }
            

            // 使用較長的時間做 timeout 以回應針對所有工作表的處理等待時間
            int timeout = 5000;  // 單位為 1/1000 秒
            // Polls once a second, up to five times. The loop ends early once the job count
            // reaches the sheet count. If any sheet failed to print, it waits the full five
            // seconds.
            while (_pdfCreator.cCountOfPrintjobs < worksheetCount && timeout > 0)
            { System.Threading.Thread.Sleep(1000); timeout -= 1000; transformManager.resetTimeOut(); }

            excel.Quit();
            excel.Dispose();
            // 前面如果沒有等待足夠時間，這時結束完成的檔案會不完整。
            Util.log("開始合併檔案");
            transformManager.resetTimeOut();
            // All queued jobs are merged here, before the printer is released below.
            _pdfCreator.cCombineAll();

            Util.log("開始列印");
            transformManager.resetTimeOut();
            _pdfCreator.cPrinterStop = false;

        }
        //override the function to increase performence
         public override string exeName()
         {
             return "excel";
         }
    }
}
