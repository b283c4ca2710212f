// Stand-in for the automation framework's search expression: the clauses of one search.
namespace ArtOfTest.WebAii.Core
{
    public class HtmlFindExpression
    {
        /// <summary>
        /// "name=value" clauses that must all hold for one element, "|" to search on from the
        /// element found so far, and "tagIndex=tag:N" for the element of that tag at 0-based index N.
        /// </summary>
        public HtmlFindExpression(params string[] clauses)
        {
            Clauses = clauses;
        }

        public string[] Clauses { get; private set; }
    }
}
