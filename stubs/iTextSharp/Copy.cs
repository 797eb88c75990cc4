// iTextSharp 5 stand-in (not served): PdfReader and PdfCopy, joining whole pages of existing PDFs, handed on to PDFsharp's import mode.
using System.IO;
using iTextSharp.text;
using PdfSharp.Pdf.IO;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal PdfSharp.Pdf.PdfDocument Source;

        public PdfReader(byte[] pdfIn)
        {
            Source = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(pdfIn), PdfDocumentOpenMode.Import);
        }

        public int NumberOfPages { get { return Source.PageCount; } }

        public void Close() { }
    }

    public class PdfImportedPage
    {
        internal readonly PdfReader Reader;
        internal readonly int PageNumber;

        internal PdfImportedPage(PdfReader reader, int pageNumber)
        {
            Reader = reader;
            PageNumber = pageNumber;
        }
    }

    // The pages are copied when added; the joined PDF is written to the stream at Document.Close (the stream is left open).
    public class PdfCopy : PdfWriter
    {
        private readonly PdfSharp.Pdf.PdfDocument joined = new PdfSharp.Pdf.PdfDocument();

        public PdfCopy(Document document, Stream os) : base(document, os) { }

        // pageNumber is 1-based.
        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber)
        {
            return new PdfImportedPage(reader, pageNumber);
        }

        public void AddPage(PdfImportedPage page)
        {
            joined.AddPage(page.Reader.Source.Pages[page.PageNumber - 1]);
        }

        internal override void Close()
        {
            if (joined.PageCount == 0)
                throw new IOException("The document has no pages.");
            joined.Save(output, false);
        }
    }
}
