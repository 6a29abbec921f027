// Stand-in for iText's iText.Kernel.Pdf (iText is not served here): the file a report is written to,
// and the document PDFsharp builds its pages in.
namespace iText.Kernel.Pdf;

/// <summary>Opens the file the PDF is written to; the document saves into it when it closes.</summary>
public class PdfWriter : IDisposable
{
    internal Stream Stream { get; }

    public PdfWriter(string filename) => Stream = new FileStream(filename, FileMode.Create, FileAccess.Write);

    public void Dispose() => Stream.Dispose();
}

/// <summary>A PDF being made: its pages live in a PDFsharp document, written out on closing.</summary>
public class PdfDocument : IDisposable
{
    private readonly PdfWriter writer;
    private bool closed;

    internal PdfSharp.Pdf.PdfDocument Pages { get; } = new();

    public PdfDocument(PdfWriter writer) => this.writer = writer;

    /// <summary>
    /// Internal here; iText's PdfDocument.Close is public.
    /// </summary>
    internal void Close()
    {
        if (closed) return;
        closed = true;
        Pages.Save(writer.Stream, false);
        writer.Dispose();
    }

    public void Dispose() => Close();
}
