// Stand-in for the automation framework's browser: it holds the page parsed from a local HTML
// file, with no scripts, styles or network.
using HtmlAgilityPack;

namespace ArtOfTest.WebAii.Core
{
    public class Browser
    {
        public Browser()
        {
            Find = new Find(this);
        }

        public Find Find { get; private set; }

        internal HtmlDocument Document { get; private set; }

        /// <summary>
        /// Loads the page from a local HTML file; searches made afterwards see that page.
        /// </summary>
        public void NavigateTo(string path)
        {
            var document = new HtmlDocument();
            document.Load(path);
            Document = document;
        }
    }
}
