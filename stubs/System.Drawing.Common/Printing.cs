// Stand-in for System.Drawing.Printing (System.Drawing.Common): the printers of this machine,
// which has none but one PDF printer with A4 paper. Printing a document writes its pages, drawn
// with SkiaSharp's PDF writer, to a file under Printed/ in the app's folder (OMN3_HOME, else the
// user's local application data folder + "/OMN3") and prints the file's path. Sizes are in
// hundredths of an inch, as on a real printer.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace System.Drawing.Printing
{
    public class PrinterSettings
    {
        internal const string PdfPrinter = "OMN3 PDF Printer";

        string _printerName;

        public static StringCollection InstalledPrinters => new StringCollection(new[] { PdfPrinter });

        /// <summary>The default printer while none is named.</summary>
        public string PrinterName
        {
            get => _printerName ?? PdfPrinter;
            set => _printerName = value;
        }

        public bool IsValid => PrinterName == PdfPrinter;

        /// <summary>A new copy on each read, as on Windows.</summary>
        public PageSettings DefaultPageSettings => new PageSettings();

        public class StringCollection : IEnumerable
        {
            readonly List<string> _names;

            public StringCollection(string[] array)
            {
                _names = new List<string>(array);
            }

            public IEnumerator GetEnumerator() => _names.GetEnumerator();
        }
    }

    public class PageSettings
    {
        /// <summary>A4.</summary>
        internal static readonly SizeF Paper = new SizeF(827, 1169);

        public bool Landscape { get; set; }

        /// <summary>The whole sheet (a PDF has no hard margins), turned with the paper.</summary>
        public RectangleF PrintableArea => new RectangleF(PointF.Empty, Landscape ? new SizeF(Paper.Height, Paper.Width) : Paper);
    }

    public class PrintPageEventArgs : EventArgs
    {
        public PrintPageEventArgs(Graphics graphics, PageSettings pageSettings)
        {
            Graphics = graphics;
            PageSettings = pageSettings;
        }

        public Graphics Graphics { get; }

        public PageSettings PageSettings { get; }

        public bool HasMorePages { get; set; }
    }

    public delegate void PrintPageEventHandler(object sender, PrintPageEventArgs e);

    public class InvalidPrinterException : Exception
    {
        public InvalidPrinterException(PrinterSettings settings) : base("No printer named \"" + settings.PrinterName + "\" is installed.")
        {
        }
    }

    public class PrintDocument : IDisposable
    {
        PageSettings _defaultPageSettings;

        public string DocumentName { get; set; } = "document";

        public PrinterSettings PrinterSettings { get; set; } = new PrinterSettings();

        public PageSettings DefaultPageSettings
        {
            get => _defaultPageSettings ??= new PageSettings();
            set => _defaultPageSettings = value;
        }

        public event PrintPageEventHandler PrintPage;

        /// <summary>Asks for pages (PrintPage) until one says there are no more, each on a sheet of its own.</summary>
        public void Print()
        {
            if (!PrinterSettings.IsValid)
                throw new InvalidPrinterException(PrinterSettings);
            var home = Environment.GetEnvironmentVariable("OMN3_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OMN3");
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "Printed")).FullName,
                DocumentName + DateTime.Now.ToString(" yyyy-MM-dd HH-mm-ss") + ".pdf");
            var pages = 0;
            using (var stream = File.Create(file))
            using (var pdf = SKDocument.CreatePdf(stream))
            {
                PrintPageEventArgs e;
                do
                {
                    var area = DefaultPageSettings.PrintableArea;
                    // A PDF measures in points, 72 to the inch.
                    var canvas = pdf.BeginPage(area.Width * 0.72f, area.Height * 0.72f);
                    canvas.Scale(0.72f);
                    using (var graphics = new Graphics(canvas))
                    {
                        e = new PrintPageEventArgs(graphics, DefaultPageSettings);
                        PrintPage?.Invoke(this, e);
                    }
                    pdf.EndPage();
                    pages++;
                }
                while (e.HasMorePages);
                pdf.Close();
            }
            Console.WriteLine("[printer] " + PrinterSettings.PrinterName + ": " + pages + " page(s) of \"" + DocumentName + "\" printed to " + file);
        }

        public void Dispose()
        {
        }
    }
}
