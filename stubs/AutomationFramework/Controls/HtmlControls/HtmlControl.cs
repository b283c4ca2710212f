// Stand-in for the automation framework's HTML control: an element found on the page.
using HtmlAgilityPack;

namespace ArtOfTest.WebAii.Controls.HtmlControls
{
    public class HtmlControl
    {
        internal HtmlNode Node { get; set; }

        public string Id
        {
            get { return Node.Id; }
        }

        public string TagName
        {
            get { return Node.Name; }
        }

        public string InnerText
        {
            get { return Node.InnerText; }
        }
    }
}
