/*
 * Wraps a viewer bookmark and adds a Parent link to the wrapper of its parent bookmark, while
 * Title, Page and Children read straight through to the wrapped bookmark. The bookmark search code
 * sets Parent as it walks the tree. GetMultiLevelTitle then climbs those links to build the
 * root-first title path that the viewer's GoToBookmark takes, so Parent must be set on every
 * ancestor before it is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace WPF_Forschung_PDF_ComponentOne
{
    class TaldezaPdfBookmark : C1.WPF.PdfViewer.Bookmark
    {
        public TaldezaPdfBookmark Parent { get; set; }
        C1.WPF.PdfViewer.Bookmark _bookmark;

        public TaldezaPdfBookmark(C1.WPF.PdfViewer.Bookmark bookmark)
        {
            _bookmark = bookmark;
        }


        public string Title { get => _bookmark.Title; }
        public int Page { get => _bookmark.Page; }
        public IEnumerable<C1.WPF.PdfViewer.Bookmark> Children { get => _bookmark.Children; }


        /// <summary>
        /// Climbs the Parent links and inserts each one at the front, so the array runs from the
        /// root down to this bookmark. For example, C under B under A gives {A, B, C}; with Parent
        /// unset the array holds only this title.
        /// </summary>
        public string[] GetMultiLevelTitle()
        {
            List<string> titleList = new List<string>();

            List<TaldezaPdfBookmark> parentList = new List<TaldezaPdfBookmark>();

            TaldezaPdfBookmark parent = Parent;

            while (parent != null)
            {
                parentList.Insert(0, parent);
                parent = parent.Parent;
            }

            foreach (TaldezaPdfBookmark p in parentList)
            {
                titleList.Add(p.Title);
            }

            titleList.Add(Title);

            return titleList.ToArray();
        }
    }  
}
