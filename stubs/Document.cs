// Stand-in for the viewer library's document types: the control only constructs or declares them.
namespace C1.WPF.Document
{
    public class C1PdfDocumentSource
    {
    }

    public class C1TextSearchManager
    {
    }
}
