/*
 * A WPF user control built around a ComponentOne PDF viewer. It loads a PDF from a typed path,
 * jumps to bookmarks by full title path, by substring, by flat index, or by a "#TALDEZA" key
 * encoded as a run of special space characters, and runs forward or backward text search. It also
 * drives toolbar commands, page rotation and page entry. Every bookmark lookup wraps the viewer's
 * bookmarks in TaldezaPdfBookmark, sets Parent links during a depth-first walk, and passes the
 * matched bookmark's root-first title array to GoToBookmark. Rotation keeps a running angle in
 * _angle, which is applied to each page container the viewer has generated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.Document;
using C1.WPF.PdfViewer;
using Microsoft.Win32;
using System.IO;
using C1.WPF;
using System.Text;

namespace WPF_Forschung_PDF_ComponentOne
{
    /// <summary>
    /// Interaktionslogik für UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Three distinct Unicode space characters that count hundreds, tens and ones when a
        /// heading key number is written as a whitespace run in a bookmark title.
        /// </summary>
        private const char WHITE_SPACE_100s = '\u2007';
        private const char WHITE_SPACE_10s = '\u2001';
        private const char WHITE_SPACE_1s = '\u2000';

        /// <summary>
        /// Only the last three characters of a key are read as its number, so the encoded values
        /// run from 1 to 999.
        /// </summary>
        private const int HEADING_KEY_NUMBER_LENGTH = 3;

        /// <summary>
        /// Text typed into the bookmark box that starts with this prefix is treated as an encoded
        /// key rather than a title.
        /// </summary>
        private const string HEADING_KEY = "#TALDEZA";
        private const string LINK_KEY = "#TALDEZA.";

        /// <summary>
        /// Used with IndexOfAny to find where the encoded run begins inside a bookmark title.
        /// </summary>
        private static char[] WHITE_SPACES = new char[] { WHITE_SPACE_100s, WHITE_SPACE_10s, WHITE_SPACE_1s};

        C1TextSearchManager tsm;

        /// <summary>
        /// Changes in steps of 90 degrees. The resets in the two rotate methods keep it between
        /// -360 and 360.
        /// </summary>
        int _angle = 0; // rotation angle 

        public UserControl1()
        {
            InitializeComponent();
            C1PdfDocumentSource c1PdfSrc = new C1PdfDocumentSource();
        }

        private void pdfViewer_Loaded(object sender, RoutedEventArgs e)
        {       
        }

        private void OpenPDFInternal_Click(object sender, RoutedEventArgs e)
        {
            LoadPdf();
        }

        private void LoadPdf()
        {
            // Removes double quotes so that a path pasted with surrounding quotes still works, and
            // writes the cleaned path back into the box.
            PdfPath.Text = PdfPath.Text.Replace("\"", "");

            if (!File.Exists(PdfPath.Text))
            {
                MessageBox.Show("PDF not found!");
                return;
            }

            pdfViewer.LoadDocument(PdfPath.Text);
            lblPageCount.Text = pdfViewer.PageCount.ToString();
        }

        private void PdfPath_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                LoadPdf();
            }
        }

        private void TextmarkText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                JumpToBookmark_Text();
            }
        }

        private void JumpToTextmarkText_Click(object sender, RoutedEventArgs e)
        {
            JumpToBookmark_Text();
        }

        private void TextmarkIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                JumpToBookmark_Index();
            }
        }

        private void JumpToTextmarkIndex_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Test");
            JumpToBookmark_Index();
        }

        /// <summary>
        /// The Select is deferred, so each enumeration creates new wrappers. The Parent links set
        /// during the walk therefore live only on the wrapper that is returned. When nothing
        /// matches, no message is shown and the view stays where it is.
        /// </summary>
        private void JumpToBookmark_Text()
        {
            IEnumerable<TaldezaPdfBookmark> bookmarks = pdfViewer.Bookmarks.Select(b => new TaldezaPdfBookmark(b));
            string searchText = TextmarkText.Text;

            if (string.IsNullOrEmpty(searchText))
            {
                MessageBox.Show("Error: Enter text!");
                return;
            }

            //TALDEZA Link detected
            if (searchText.StartsWith(HEADING_KEY))
            {
                    // Example: "#TALDEZA012" keeps "012", which is 12, giving one tens character
                    // and two ones characters. The bare "#TALDEZA" keeps "EZA", which does not
                    // parse, so the result is empty and no title can match.
                    searchText = taldezaKeyToWhitespaceSequence(searchText);

                    TaldezaPdfBookmark foundBookmark_rest = getBookmarkByTextSimplified(bookmarks, null, searchText);

                    if (foundBookmark_rest != null)
                    {
                        pdfViewer.GoToBookmark(foundBookmark_rest.GetMultiLevelTitle());
                    }

                    return;
            }

            //Default behaviour
            TaldezaPdfBookmark foundBookmark = ContainsCheckbox.IsChecked == true
                ? getBookmarkByText_Contains(bookmarks, null, searchText, new List<string>())
                : getBookmarkByText(bookmarks, null, searchText, new List<string>());

            if (foundBookmark != null)
            {
                pdfViewer.GoToBookmark(foundBookmark.GetMultiLevelTitle());
            }


        }

        /// <summary>
        /// Turns the last three digits of a key into a whitespace run, e.g. "#TALDEZA123" gives one
        /// hundreds char, two tens chars and three ones chars. Returns empty for blank, non-numeric
        /// or zero input.
        /// </summary>
        private string taldezaKeyToWhitespaceSequence(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "";

            // The only caller passes text that starts with HEADING_KEY, which guarantees at least
            // three characters here.
            key = key.Substring(key.Length - HEADING_KEY_NUMBER_LENGTH);

            int number;



            // A tail such as "-12" still parses. Its tens and ones counts come out negative, so no
            // loop runs and the result is empty.
            if (!int.TryParse(key, out number)) return "";

            if (number == 0) return "";

            int whiteSpace_100s = 0;
            
            // Example: 345 gives 3 hundreds and leaves 45, which gives 4 tens and 5 ones. A
            // three-character tail caps each count at 9.
            if (number >= 100)
            {
                whiteSpace_100s = number / 100;
                number -= whiteSpace_100s * 100;
            }

            int whiteSpace_10s = number / 10;
            int whiteSpace_1s = number % 10;

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < whiteSpace_100s; i++) 
            {
                sb.Append(WHITE_SPACE_100s);
            }

            for (int i = 0; i < whiteSpace_10s; i++)
            {
                sb.Append(WHITE_SPACE_10s);
            }

            for (int i = 0; i < whiteSpace_1s; i++)
            {
                sb.Append(WHITE_SPACE_1s);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The index is zero-based and counts every bookmark in the pre-order flattening done by
        /// getBookmarkByIndex. An index out of range finds nothing and shows no message.
        /// </summary>
        private void JumpToBookmark_Index()
        {
            int bookmarkIndex;

            if (int.TryParse(TextmarkIndex.Text, out bookmarkIndex))
            {
                TaldezaPdfBookmark foundBookmark = getBookmarkByIndex(bookmarkIndex);

                if (foundBookmark != null)
                {
                    pdfViewer.GoToBookmark(foundBookmark.GetMultiLevelTitle());
                }
            }
            else
            {
                MessageBox.Show("Error: Not a number!");
            }
        }

        /// <summary>
        /// Walks the tree depth-first, parents before children, and returns the first match. A
        /// title matches when the text from its first special space to its end equals the search
        /// run exactly. For example, "Kapitel" followed by one tens and two ones characters matches
        /// key 12, but nothing may follow the run. The BOM and zero-width spaces are trimmed only
        /// at the ends of the title, never the special spaces.
        /// </summary>
        private TaldezaPdfBookmark getBookmarkByTextSimplified(IEnumerable<TaldezaPdfBookmark> bookmarks, TaldezaPdfBookmark parent, string searchText)
        {
            searchText = searchText.Trim('\uFEFF', '\u200B');

            foreach (TaldezaPdfBookmark bookmark in bookmarks)
            {
                if (parent != null)
                {
                    // Sets the back-link so that GetMultiLevelTitle on a nested match can rebuild
                    // the full title path.
                    bookmark.Parent = parent;
                }

                string title = bookmark.Title.Trim('\uFEFF', '\u200B');

                int firstIndex = title.IndexOfAny(WHITE_SPACES);

                if (firstIndex != -1)
                {
                    string title_rest = title.Substring(firstIndex);

                    if (searchText == title_rest)
                    {
                        return bookmark;
                    }
                }

                
                if (bookmark.Children.Count() > 0)
                {
                    IEnumerable<TaldezaPdfBookmark> childBookmarks = bookmark.Children.Select(c => new TaldezaPdfBookmark(c));

                    TaldezaPdfBookmark result_child = getBookmarkByTextSimplified(childBookmarks, bookmark, searchText);

                    if (result_child != null)
                    {
                        return result_child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// currentBookmarksTree is a path stack shared by all recursion levels. Each title is
        /// pushed before the comparison, so the search must name the whole path from the root,
        /// joined with "|". For example, "Chapter 1|Section 2" finds the "Section 2" child of
        /// "Chapter 1". Each title is trimmed of BOM and zero-width spaces at its ends before
        /// joining.
        /// </summary>
        private TaldezaPdfBookmark getBookmarkByText(IEnumerable<TaldezaPdfBookmark> bookmarks, TaldezaPdfBookmark parent, string searchTerm, List<string> currentBookmarksTree)
        {
            searchTerm = searchTerm.Trim('\uFEFF', '\u200B');

            foreach (TaldezaPdfBookmark bookmark in bookmarks)
            {
                if (parent != null)
                {
                    bookmark.Parent = parent;
                }

                currentBookmarksTree.Add(bookmark.Title);

                string fullTitle = string.Join("|", currentBookmarksTree.Select(s => s.Trim('\uFEFF', '\u200B')));

                if(searchTerm == fullTitle)
                {
                    return bookmark;
                }

                if (bookmark.Children.Count() > 0)
                {
                    IEnumerable<TaldezaPdfBookmark> childBookmarks = bookmark.Children.Select(c => new TaldezaPdfBookmark(c));

                    TaldezaPdfBookmark result_child = getBookmarkByText(childBookmarks, bookmark, searchTerm, currentBookmarksTree);

                    if (result_child != null)
                    {
                        return result_child;
                    }
                }

                // Popping after the children keeps the stack equal to the current bookmark's own
                // path. Without it, siblings would be joined onto one another's titles. When a
                // match is found the stack is left unpopped, and the caller discards it.
                currentBookmarksTree.RemoveAt(currentBookmarksTree.Count - 1);
            }

            return null;
        }

        /// <summary>
        /// Uses the same walk and path stack as getBookmarkByText, but matches when the search is
        /// an ordinal, case-sensitive substring of the joined path. Because ancestors are checked
        /// before their children, a term found in a parent's title returns the parent. Input of
        /// only BOM or zero-width spaces trims to empty, which is contained in every path, so the
        /// first top-level bookmark is returned.
        /// </summary>
        private TaldezaPdfBookmark getBookmarkByText_Contains(IEnumerable<TaldezaPdfBookmark> bookmarks, TaldezaPdfBookmark parent, string searchTerm, List<string> currentBookmarksTree)
        {
            searchTerm = searchTerm.Trim('\uFEFF', '\u200B');

            foreach (TaldezaPdfBookmark bookmark in bookmarks)
            {
                if (parent != null)
                {
                    bookmark.Parent = parent;
                }

                currentBookmarksTree.Add(bookmark.Title);

                string fullTitle = string.Join("|", currentBookmarksTree.Select(s => s.Trim('\uFEFF', '\u200B')));

                if (fullTitle.Contains(searchTerm))
                {
                    return bookmark;
                }

                if (bookmark.Children.Count() > 0)
                {
                    IEnumerable<TaldezaPdfBookmark> childBookmarks = bookmark.Children.Select(c => new TaldezaPdfBookmark(c));

                    TaldezaPdfBookmark result_child = getBookmarkByText_Contains(childBookmarks, bookmark, searchTerm, currentBookmarksTree);

                    if (result_child != null)
                    {
                        return result_child;
                    }
                }

                currentBookmarksTree.RemoveAt(currentBookmarksTree.Count - 1);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the flat list on every call. For example, tree A(B, C), D gives A=0, B=1, C=2,
        /// D=3.
        /// </summary>
        private TaldezaPdfBookmark getBookmarkByIndex(int index)
        {
            List<TaldezaPdfBookmark> bookmarkList = new List<TaldezaPdfBookmark>();

            foreach (C1.WPF.PdfViewer.Bookmark bookmark in pdfViewer.Bookmarks)
            {
                addBookmarksToCollection(new TaldezaPdfBookmark(bookmark), null, bookmarkList);
            }

            if (index >= 0 && index < bookmarkList.Count) return bookmarkList[index];

            return null;
        }

        private void addBookmarksToCollection(TaldezaPdfBookmark bookmark, TaldezaPdfBookmark parent, List<TaldezaPdfBookmark> collection)
        {
            // Adding a bookmark before recursing into its children is what gives the pre-order
            // numbering.
            collection.Add(bookmark);

            if (parent != null)
            {
                bookmark.Parent = parent;
            }

            foreach (C1.WPF.PdfViewer.Bookmark child in bookmark.Children)
            {
                addBookmarksToCollection(new TaldezaPdfBookmark(child), bookmark, collection);
            }
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SearchPdf(sender);
            }
        }

        private void SearchText_Click(object sender, RoutedEventArgs e)
        {
            SearchPdf(sender);
        }

        /// <summary>
        /// sender picks the direction: Previous searches backward; Next, and the text box on Return,
        /// search forward.
        /// </summary>
        private void SearchPdf(object sender)
        {
 
            if(string.IsNullOrEmpty(SearchTextBox.Text))
            {
                MessageBox.Show("Error: No search text!");
                return;
            }

            // Matches are highlighted with this half-transparent green, which is set again before
            // each search.
            pdfViewer.SelectionBackground = new SolidColorBrush(Color.FromRgb(0, 255, 0)) { Opacity = 0.5 };

            pdfViewer.FindText = SearchTextBox.Text;

            // A sender that is neither button nor the text box still sets FindText but runs no
            // search.
            if (sender == SearchNext || sender == SearchTextBox)
            {
                pdfViewer.FindNext();
            }
            else if(sender == SearchPrev)
            {
                pdfViewer.FindPrevious();
            }
        }

        private void pdfViewer_PageNumberChanged(object sender, C1.WPF.PropertyChangedEventArgs<int> e)
        {
            // Shows the viewer's current page in the page box, which is the same box
            // tbPage_KeyDown reads for page jumps.
            tbPage.Text = e.NewValue.ToString();
        }

        private void pdfViewer_AttachmentClick(object sender, C1.WPF.PdfViewer.AttachmentClickEventArgs e)
        {
            MessageBox.Show("attachment clicked");
        }

        private void pdfViewer_RequestNavigate(object sender, C1.WPF.PdfViewer.RequestNavigateEventArgs e)
        {
            // A null Uri is written as "(null)" so that ToString is never called on null.
            MessageBox.Show("link clicked: Target=" + e.Target + " URI=" + (e.Uri == null ? "(null)" : e.Uri.ToString()));
        }

        /// <summary>
        /// One handler for all toolbar buttons. Buttons tied to a viewer command run it only when
        /// CanExecute allows. The other buttons are matched afterwards and handled directly.
        /// Hide/show makes the viewer Visible only when it is Collapsed, and any other state
        /// becomes Collapsed.
        /// </summary>
        private void ToolbarButton_Click(object sender, RoutedEventArgs e)
        {
            ICommand cmd = null;

            if (sender == this.tbZoomIn) cmd = pdfViewer.IncreaseZoomCommand;
            else if (sender == this.tbZoomOut) cmd = pdfViewer.DecreaseZoomCommand;
            else if (sender == this.tbFirstPage) cmd = pdfViewer.FirstPageCommand;
            else if (sender == this.tbPrevPage) cmd = pdfViewer.PreviousPageCommand;
            else if (sender == this.tbNextPage) cmd = pdfViewer.NextPageCommand;
            else if (sender == this.tbLastPage) cmd = pdfViewer.LastPageCommand;
            else if (sender == this.tbSave) cmd = pdfViewer.SaveCommand;
            else if (sender == this.tbPrint) cmd = pdfViewer.PrintCommand;

            if (cmd != null)
            {
                if (cmd.CanExecute(null)) cmd.Execute(null);
            }
            else if (sender == this.tbRotateC)
            {
                RotateClockwise();
            }
            else if (sender == this.tbRotateCC)
            {
                RotateCounterClockwise();
            }
            else if(sender == tbPageWidth)
            {
                pdfViewer.ViewMode = ViewMode.PageWidth;
            }
            else if (sender == tbWholePage)
            {
                pdfViewer.ViewMode = ViewMode.WholePage;
            }
            else if (sender == tbHideShow)
            {
                pdfViewer.Visibility = pdfViewer.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Resetting before adding takes 360 to 90 rather than 450. For example, 270 goes to 360,
        /// and the next click goes to 90.
        /// </summary>
        void RotateClockwise()
        {
            if (_angle >= 360) _angle = 0;
            _angle = _angle + 90;
            Rotate();
        }
        /// <summary>
        /// This mirrors the clockwise reset, so -360 becomes -90 on the next click.
        /// </summary>
        void RotateCounterClockwise()
        {
            if (_angle <= -360) _angle = 0;
            _angle = _angle - 90;
            Rotate();
        }
        void Rotate()
        {
            // Looks up the page list part by name in the viewer's template, and expects the first
            // visual child of each page container to be a Border.
            C1ListViewer pageList = pdfViewer.Template.FindName("PageList", pdfViewer) as C1ListViewer;

            for (int i = 0; i < pageList.Items.Count; i++)
            {
                DependencyObject container = pageList.ItemContainerGenerator.ContainerFromIndex(i);

                // The generator returns null for items whose containers have not been generated,
                // so those pages are skipped on this pass.
                if (container != null)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(container, 0);
                    if (child is Border border)
                    {
                        // A fresh transform built from the absolute angle, turning around the
                        // border's center. Because it is a RenderTransform, the page keeps its
                        // layout slot instead of being re-measured.
                        border.RenderTransform = new RotateTransform(_angle, border.ActualWidth / 2, border.ActualHeight / 2);//angle int
                    }
                }
            }
        }

        private void tbPage_KeyDown(object sender, KeyEventArgs e)
        {
            Console.WriteLine("> " + pdfViewer.PageCount);

            if (e.Key == Key.Return)
            {
                int page;

                // The parsed number goes to GoToPage without any range check against PageCount.
                if (int.TryParse(tbPage.Text, out page))
                {
                    pdfViewer.GoToPage(page);
                }
                else
                {
                    MessageBox.Show("Error: invalid page");
                }
            }
        }
    }

    
}
