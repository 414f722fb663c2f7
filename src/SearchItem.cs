/*
 * Holds one search hit as an ID plus page, bounds, position and nearby text, all as strings.
 */
namespace WPF_Forschung_PDF_ComponentOne
{
    public class SearchItem
    {
        public int ID { get; set; }
        public string Page { get; set; }
        public string Bounds { get; set; }
        public string Position { get; set; }
        public string NearText { get; set; }
    }
}
