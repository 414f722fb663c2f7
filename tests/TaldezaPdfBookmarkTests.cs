/*
 * Checks that a bookmark wrapper chained to its ancestors through Parent lists the titles from the
 * outermost ancestor down to its own, and that one with no Parent lists just its own title.
 */
using C1.WPF.PdfViewer;
using Xunit;

namespace WPF_Forschung_PDF_ComponentOne.Tests
{
    public class TaldezaPdfBookmarkTests
    {
        [Fact]
        public void GetMultiLevelTitle_GivesTitlesRootFirst()
        {
            TaldezaPdfBookmark chapter = new TaldezaPdfBookmark(new Bookmark { Title = "Chapter" });
            TaldezaPdfBookmark section = new TaldezaPdfBookmark(new Bookmark { Title = "Section" }) { Parent = chapter };
            TaldezaPdfBookmark item = new TaldezaPdfBookmark(new Bookmark { Title = "Item" }) { Parent = section };

            Assert.Equal(new[] { "Chapter", "Section", "Item" }, item.GetMultiLevelTitle());
            // The root case expects a single title, as no ancestor is set.
            Assert.Equal(new[] { "Chapter" }, chapter.GetMultiLevelTitle());
        }
    }
}
