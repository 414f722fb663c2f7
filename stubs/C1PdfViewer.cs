// Stand-in for the viewer library's PDF viewer control. The PDF is read with PdfPig: page count,
// outline, page text, link and file-attachment annotations. Pages are not drawn: each shows as a
// plain placeholder with its number, its text and its links and attachments.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Win32;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Actions;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Outline;
using PdfOutline = UglyToad.PdfPig.Outline.Bookmarks;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.PdfViewer")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace C1.WPF.PdfViewer
{
    public enum ViewMode
    {
        PageWidth,
        WholePage
    }

    public class RequestNavigateEventArgs : EventArgs
    {
        /// <summary>The address of a URI link, else null.</summary>
        public Uri Uri { get; set; }
        /// <summary>The 1-based page of a link inside the document, else null.</summary>
        public string Target { get; set; }
    }

    public class AttachmentClickEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Shows the loaded PDF as a list of page items in the template part "PageList".
    /// </summary>
    public class C1PdfViewer : Control
    {
        string _path;
        string[] _texts = new string[0];
        Size[] _sizes = new Size[0];
        readonly ObservableCollection<FrameworkElement> _pages = new ObservableCollection<FrameworkElement>();
        readonly List<TextBlock> _textBlocks = new List<TextBlock>();
        C1ListViewer _pageList;
        int _page;
        double _zoom = 1;
        ViewMode _viewMode;
        // Page index in the high half, character index in the low half; -1 before the first find.
        long _found = -1;

        static C1PdfViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(C1PdfViewer), new FrameworkPropertyMetadata(typeof(C1PdfViewer)));
        }

        public C1PdfViewer()
        {
            IncreaseZoomCommand = new ViewerCommand(this, () => Zoom(1.25));
            DecreaseZoomCommand = new ViewerCommand(this, () => Zoom(0.8));
            FirstPageCommand = new ViewerCommand(this, () => GoToPage(1));
            PreviousPageCommand = new ViewerCommand(this, () => GoToPage(_page - 1));
            NextPageCommand = new ViewerCommand(this, () => GoToPage(_page + 1));
            LastPageCommand = new ViewerCommand(this, () => GoToPage(PageCount));
            SaveCommand = new ViewerCommand(this, Save);
            PrintCommand = new ViewerCommand(this, Print);
            SizeChanged += (s, e) => LayoutPages();
        }

        public event EventHandler<PropertyChangedEventArgs<int>> PageNumberChanged;
        public event EventHandler<RequestNavigateEventArgs> RequestNavigate;
        public event EventHandler<AttachmentClickEventArgs> AttachmentClick;

        public int PageCount => _texts.Length;
        public IList<Bookmark> Bookmarks { get; private set; } = new List<Bookmark>();
        public string FindText { get; set; }
        public Brush SelectionBackground { get; set; }

        public ICommand IncreaseZoomCommand { get; }
        public ICommand DecreaseZoomCommand { get; }
        public ICommand FirstPageCommand { get; }
        public ICommand PreviousPageCommand { get; }
        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand PrintCommand { get; }

        public ViewMode ViewMode
        {
            get { return _viewMode; }
            set { _viewMode = value; LayoutPages(); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _pageList = GetTemplateChild("PageList") as C1ListViewer;
            if (_pageList != null) _pageList.ItemsSource = _pages;
        }

        public void LoadDocument(string path)
        {
            using (PdfDocument document = PdfDocument.Open(path))
            {
                var pages = document.GetPages().ToList();
                _texts = pages.Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
                _sizes = pages.Select(p => new Size(p.Width, p.Height)).ToArray();
                Bookmarks = document.TryGetBookmarks(out PdfOutline outline) ? outline.Roots.Select(ToBookmark).ToList() : new List<Bookmark>();
                _pages.Clear();
                _textBlocks.Clear();
                foreach (var page in pages) _pages.Add(CreatePage(page.Number, page.GetAnnotations()));
            }

            _path = path;
            _found = -1;
            LayoutPages();
            CommandManager.InvalidateRequerySuggested();
            GoToPage(1);
        }

        public void GoToPage(int page)
        {
            if (page < 1 || page > PageCount) return;

            _page = page;
            _pageList?.ScrollIntoView(_pages[page - 1]);
            PageNumberChanged?.Invoke(this, new PropertyChangedEventArgs<int>(page));
        }

        /// <summary>
        /// Follows titles[0] among the top-level bookmarks, titles[1] among its children and so on.
        /// </summary>
        public void GoToBookmark(string[] titles)
        {
            IList<Bookmark> level = Bookmarks;
            Bookmark bookmark = null;

            foreach (string title in titles)
            {
                bookmark = level.FirstOrDefault(b => b.Title == title);
                if (bookmark == null) return;
                level = bookmark.Children;
            }

            if (bookmark != null) GoToPage(bookmark.Page);
        }

        public void FindNext()
        {
            Find(true);
        }

        public void FindPrevious()
        {
            Find(false);
        }

        void Find(bool forward)
        {
            if (string.IsNullOrEmpty(FindText)) return;

            List<long> hits = new List<long>();
            for (int p = 0; p < _texts.Length; p++)
            {
                for (int i = _texts[p].IndexOf(FindText, StringComparison.OrdinalIgnoreCase); i >= 0; i = _texts[p].IndexOf(FindText, i + 1, StringComparison.OrdinalIgnoreCase))
                {
                    hits.Add(((long)p << 32) | (uint)i);
                }
            }
            if (hits.Count == 0) return;

            // The next or previous hit after the last one found, wrapping around at either end.
            int k = forward ? hits.FindIndex(h => h > _found) : hits.FindLastIndex(h => h < _found);
            long hit = hits[k >= 0 ? k : forward ? 0 : hits.Count - 1];

            if (_found >= 0) _textBlocks[(int)(_found >> 32)].Text = _texts[_found >> 32];
            _found = hit;

            int page = (int)(hit >> 32), index = (int)(hit & uint.MaxValue);
            string text = _texts[page];
            TextBlock block = _textBlocks[page];
            block.Inlines.Clear();
            block.Inlines.Add(text.Substring(0, index));
            block.Inlines.Add(new Run(text.Substring(index, FindText.Length)) { Background = SelectionBackground });
            block.Inlines.Add(text.Substring(index + FindText.Length));
            GoToPage(page + 1);
        }

        static Bookmark ToBookmark(BookmarkNode node)
        {
            Bookmark bookmark = new Bookmark { Title = node.Title, Page = (node as DocumentBookmarkNode)?.PageNumber ?? 0 };
            bookmark.Children.AddRange(node.Children.Select(ToBookmark));
            return bookmark;
        }

        FrameworkElement CreatePage(int number, IEnumerable<Annotation> annotations)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(8), ClipToBounds = true };
            TextBlock text = new TextBlock { Text = _texts[number - 1], TextWrapping = TextWrapping.Wrap };
            _textBlocks.Add(text);
            panel.Children.Add(new TextBlock { Text = "Page " + number, FontWeight = FontWeights.Bold });
            panel.Children.Add(text);

            foreach (Annotation annotation in annotations)
            {
                Hyperlink link = new Hyperlink();
                if (annotation.Type == AnnotationType.FileAttachment)
                {
                    link.Inlines.Add("Attachment " + annotation.Content);
                    link.Click += (s, e) => AttachmentClick?.Invoke(this, new AttachmentClickEventArgs());
                }
                else if (annotation.Type == AnnotationType.Link && (annotation.Action is UriAction || annotation.Action is AbstractGoToAction))
                {
                    RequestNavigateEventArgs args = new RequestNavigateEventArgs();
                    if (annotation.Action is UriAction uri)
                    {
                        Uri.TryCreate(uri.Uri, UriKind.RelativeOrAbsolute, out Uri address);
                        args.Uri = address;
                        link.Inlines.Add(uri.Uri);
                    }
                    else
                    {
                        args.Target = ((AbstractGoToAction)annotation.Action).Destination?.PageNumber.ToString();
                        link.Inlines.Add("Go to page " + args.Target);
                    }
                    link.Click += (s, e) => RequestNavigate?.Invoke(this, args);
                }
                else continue;

                panel.Children.Add(new TextBlock(link));
            }

            return panel;
        }

        /// <summary>
        /// Fits each page item to the viewer's width or height, times the zoom.
        /// </summary>
        void LayoutPages()
        {
            for (int i = 0; i < _pages.Count; i++)
            {
                double ratio = _sizes[i].Height / _sizes[i].Width;
                double width = ViewMode == ViewMode.PageWidth ? ActualWidth - 60 : (ActualHeight - 40) / ratio;
                _pages[i].Width = Math.Max(width, 50) * _zoom;
                _pages[i].Height = _pages[i].Width * ratio;
            }
        }

        void Zoom(double factor)
        {
            _zoom *= factor;
            LayoutPages();
        }

        void Save()
        {
            SaveFileDialog dialog = new SaveFileDialog { FileName = Path.GetFileName(_path), Filter = "PDF|*.pdf" };
            if (dialog.ShowDialog() == true) File.Copy(_path, dialog.FileName, true);
        }

        /// <summary>
        /// Prints one sheet a page, each with the page's text, as the pages are not drawn.
        /// </summary>
        void Print()
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) return;

            FixedDocument document = new FixedDocument();
            for (int i = 0; i < PageCount; i++)
            {
                FixedPage page = new FixedPage { Width = _sizes[i].Width * 96 / 72, Height = _sizes[i].Height * 96 / 72 };
                page.Children.Add(new TextBlock { Text = _texts[i], TextWrapping = TextWrapping.Wrap, Width = page.Width - 96, Margin = new Thickness(48) });
                PageContent content = new PageContent();
                ((IAddChild)content).AddChild(page);
                document.Pages.Add(content);
            }
            dialog.PrintDocument(document.DocumentPaginator, Path.GetFileName(_path));
        }

        /// <summary>A viewer command, which can run only while a document is loaded.</summary>
        class ViewerCommand : ICommand
        {
            readonly C1PdfViewer _viewer;
            readonly Action _execute;

            public ViewerCommand(C1PdfViewer viewer, Action execute)
            {
                _viewer = viewer;
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return _viewer._path != null;
            }

            public void Execute(object parameter)
            {
                _execute();
            }
        }
    }
}
