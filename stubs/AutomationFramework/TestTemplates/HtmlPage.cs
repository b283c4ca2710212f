// Stand-in for the automation framework's base of recorded page objects.
using ArtOfTest.WebAii.Controls.HtmlControls;
using ArtOfTest.WebAii.Core;

namespace ArtOfTest.WebAii.TestTemplates
{
    public class HtmlPage
    {
        private readonly Find _find;

        public HtmlPage(string url, Find find)
        {
            Url = url;
            _find = find;
        }

        /// <summary>
        /// The address the page was recorded at.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Searches the page for the element that all the clauses describe; null when none does.
        /// </summary>
        public T Get<T>(params string[] clauses) where T : HtmlControl, new()
        {
            return _find.ByExpression<T>(new HtmlFindExpression(clauses));
        }
    }
}
