/*
 * Keeps the text given at construction and prints it as a single page on the named printer, in
 * 9-point Courier New, drawn in black from the top-left corner of the page margins.
 */
using System.Drawing;
using System.Drawing.Printing;

namespace QuasaRix
{
    /// <summary>
    /// Prints a receipt's text on a named printer.
    /// </summary>
    public class PrinterHelper
    {
        private readonly string _text;

        public PrinterHelper(string text)
        {
            _text = text;
        }

        public void Print(string printerName)
        {
            // Print runs the PrintPage handler before it returns, so the font is still alive when
            // the handler uses it.
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font("Courier New", 9f))
            {
                document.PrinterSettings.PrinterName = printerName;
                // HasMorePages is left false, so printing stops after this one page.
                document.PrintPage += (sender, e) => e.Graphics.DrawString(_text, font, Brushes.Black, e.MarginBounds.Location);
                document.Print();
            }
        }
    }
}
