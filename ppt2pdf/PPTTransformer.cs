/*
 * Turns a PowerPoint file into PDF, PDF/A or JPEG output by printing it from PowerPoint through
 * PDFCreator. printToPDF first builds PDFCreator options from the option string and hands them to
 * _pdfCreator. It then copies sourceFile to _tempSourceFile and opens that copy without a window.
 * Each slide gets a small text label before the whole presentation is printed and PowerPoint is
 * shut down. exeName gives the process name linked to this transformer.
 */
using System;
using PDFCreator;
using NetOffice.PowerPointApi;
using System.IO;
using Transform;
namespace ppt2pdf
{
	public class PPTTransformer : Transformer
	{
		public PPTTransformer() : base()
		{
			
		}
		
    	public override void printToPDF()
        {
    		clsPDFCreatorOptions cOptions = null;
    		
    		// The mapping is case-insensitive: "pdf" gives PDF, an empty option or "pdfa" gives
    		// PDF/A, and "jpg" gives JPEG.
    		if(option.ToLower() == "pdf")
    			cOptions = preparePrinterOption(Format.PDF);
    		if(option.ToLower() == "" || option.ToLower() == "pdfa")
    			cOptions = preparePrinterOption(Format.PDFA);
    		if(option.ToLower() == "jpg")
    		{
    			cOptions = preparePrinterOption(Format.JPEG);
    		}
    		cOptions.AutosaveFilename = Path.GetFileNameWithoutExtension(outputFile);
    		if(option.ToLower() == "jpg")
    		{
    			FileInfo oriFile = new FileInfo(sourceFile);
    			// Example: outputFile "report.pdf" and sourceFile "deck.ppt" give "reportppt.JPG",
    			// and OnePagePerFile makes one image per printed page.
    			cOptions.AutosaveFilename = cOptions.AutosaveFilename + oriFile.Extension.Replace(".","") +".JPG";
    			cOptions.OnePagePerFile = 1;
    		}
    		_pdfCreator.cOptions = cOptions;
    		
			// Labels are added to the copy, so the source file is left unchanged, and File.Copy
			// without an overwrite flag throws if the temp file already exists.
			File.Copy(sourceFile,_tempSourceFile);
			
			Util.log("=============================================");
			Util.log("開始轉置：" + sourceFile + " => " + outputFile);
			
			LateBindingApi.Core.Factory.Initialize();
			NetOffice.PowerPointApi.Application powerPnt = new NetOffice.PowerPointApi.Application();
		    powerPnt.DisplayAlerts = NetOffice.PowerPointApi.Enums.PpAlertLevel.ppAlertsNone;
		    powerPnt.Activate();
		    // The arguments set ReadOnly, Untitled and WithWindow to false, so the copy opens
		    // editable with no visible window.
		    NetOffice.PowerPointApi.Presentation pres = powerPnt.Presentations.Open(_tempSourceFile,NetOffice.OfficeApi.Enums.MsoTriState.msoFalse,NetOffice.OfficeApi.Enums.MsoTriState.msoFalse,NetOffice.OfficeApi.Enums.MsoTriState.msoFalse);
		    pres.PageSetup.SlideOrientation = NetOffice.OfficeApi.Enums.MsoOrientation.msoOrientationHorizontal;
		    // Printing in the foreground makes PrintOut return only after spooling, before the
		    // presentation is closed.
		    pres.PrintOptions.PrintInBackground = NetOffice.OfficeApi.Enums.MsoTriState.msoFalse;
		    
		    // The Slides collection is 1-based, hence the loop from 1 to Count inclusive.
		    for(int i=1; i <= pres.Slides.Count; i++)
		    {
		    	Slide slide = pres.Slides[i];
		    	try
		    	{
		    		// The label is placed at the left edge, 20 points above the slide's bottom (a
		    		// 540-point slide gives top 520), with upward text orientation. Errors on a
		    		// slide are swallowed so printing still goes ahead.
		    		NetOffice.PowerPointApi.Shape shape = slide.Shapes.AddLabel(NetOffice.OfficeApi.Enums.MsoTextOrientation.msoTextOrientationUpward,0,pres.PageSetup.SlideHeight - 20,0,0);
					NetOffice.PowerPointApi.TextRange txRange = shape.TextFrame.TextRange;
				    txRange.Text = "由PPT轉置";
				    txRange.Font.Name = "Comic Sans MS";
				    txRange.Font.Size = 10; 

		    	}
		    	catch{
		    	}
			    
		    }		    	    		    
		    
		    pres.PrintOut();
		    pres.Close();
		    powerPnt.Quit();
		    powerPnt.Dispose();
			
        }
		
    	/// <summary>
    	/// Returns the PowerPoint process name.
    	/// </summary>
    	public override string exeName()
        {
    		return "powerpnt";
        }
	}
}
