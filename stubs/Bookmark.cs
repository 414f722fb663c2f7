// Stand-in for the viewer library's bookmark: one outline entry of the loaded PDF.
using System.Collections.Generic;

namespace C1.WPF.PdfViewer
{
    public class Bookmark
    {
        public string Title { get; set; }
        /// <summary>1-based page the bookmark points to; 0 when it points outside the document.</summary>
        public int Page { get; set; }
        public List<Bookmark> Children { get; } = new List<Bookmark>();
    }
}
