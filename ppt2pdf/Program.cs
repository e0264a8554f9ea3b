/*
 * Entry point that reads the command line through Util.handleOption, fills in the heading,
 * extension and tool name, and passes the options and a PPTTransformer to TransformManager. It
 * then polls Finalized every 250 ms so the process stays alive until the transform reports that it
 * is done.
 */
using System;
using Transform;
using System.Threading;

namespace ppt2pdf
{
    class Program
    {
        static void Main(string[] args)
        {
        	
            CommandLineOptions options = Util.handleOption(args,"  ppt2pdf -將PPT格式文件轉置為PDF或PDF/A格式文件,版本:1.0.0.1","ppt","ppt2pdf"); 
            options.headingInfo = "  ppt2pdf - 將PPT格式檔案轉置為PDF格式檔案,版本:1.0.0.1";
            options.formatExtension = "ppt";
            options.toolName = "ppt2pdf";
            
            if(options.verbose)
            	Console.WriteLine("記錄檔：" + options.logFile);
            
            TransformManager transformManager = new TransformManager(options,new PPTTransformer());
            
            transformManager.performTransform();
            
            while(transformManager.Finalized != true)
            {
            	Thread.Sleep(250);
            }
            
        }
    }
}
