/*
 * Drives Word through COM interop. MoveObject starts a hidden Word and opens the file. It moves
 * each floating shape that runs past the right or bottom page edge back to that edge, saves, and
 * leaves the document and Word open. Quit then ends that Word, and it needs a prior MoveObject to
 * set oWD.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace VBWord
{
    public class VBWord
    {
        private Microsoft.Office.Interop.Word.Application oWD;

        //開啟文件，將超出頁面的浮動物件移回頁面內並存檔，文件保持開啟
        public void MoveObject(string fileName)
        {
            object oMissing = System.Reflection.Missing.Value;
            object oFile = fileName;

            oWD = new Microsoft.Office.Interop.Word.ApplicationClass();
            oWD.Visible = false;

            Microsoft.Office.Interop.Word._Document oDoc = oWD.Documents.Open(ref oFile, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);

            foreach (Shape shape in oDoc.Shapes)
            {
                // Example: Left 500 and Width 200 on a 595-point page reach 700, so Left becomes
                // 395.
                if (shape.Left + shape.Width > oDoc.PageSetup.PageWidth)
                {
                    shape.Left = oDoc.PageSetup.PageWidth - shape.Width;
                }
                if (shape.Top + shape.Height > oDoc.PageSetup.PageHeight)
                {
                    shape.Top = oDoc.PageSetup.PageHeight - shape.Height;
                }
            }

            oDoc.Save();
        }

        //關閉Word
        public void Quit()
        {
            object oMissing = System.Reflection.Missing.Value;
            oWD.Quit(ref oMissing, ref oMissing, ref oMissing);
        }
    }
}
