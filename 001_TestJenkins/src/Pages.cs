/*
 * Provides page objects for two Google search URLs, each built on demand against the manager's
 * active browser. Pages keeps the Manager from its constructor. Each page property creates a new
 * HtmlPage subclass with a fixed URL and that browser's Find, so the object follows whichever
 * browser is active when it is read. Each page class finds elements through Get, using
 * find-expression strings. Its Expressions property returns the same strings as HtmlFindExpression
 * fields, for callers that need the expression rather than the element.
 */
namespace TestJenkins
{
    using ArtOfTest.WebAii.Controls.HtmlControls;
    using ArtOfTest.WebAii.Core;
    using ArtOfTest.WebAii.TestTemplates;

    public class Pages 
    {
        /// <summary>
        /// Read on every page property access to reach the currently active browser.
        /// </summary>
        private Manager _manager;
        
        public Pages(Manager manager)
        {
            _manager = manager;
        }

        public GooglePage Google 
        {
            // A new GooglePage is built on each read, so nothing is cached between calls.
            get
            {
                return new GooglePage("https://www.google.cl/#spf=1",
                        _manager.ActiveBrowser.Find);
            }
        }
        
        public JenkinsBuscarConGooglePage JenkinsBuscarConGoogle 
        {
            get
            {
                // The search term sits in the URL fragment, so this page object stands for the
                // results view of that query.
                return new JenkinsBuscarConGooglePage("https://www.google.cl/#q=jenkins&spf=299",
                        _manager.ActiveBrowser.Find);
            }
        }
        
        public class GooglePage: HtmlPage
        {
            public GooglePage(string url, Find find): base(url, find)
            {
            }
            
            public ExpressionDefinitions Expressions
            {
                get
                {
                    return new ExpressionDefinitions();
                }
            }
            
            public HtmlDiv LgaDiv
            {
                get
                {
                    // Both conditions, id and tag name, must match. The element is looked up again
                    // on every read.
                    return Get<HtmlDiv>(
                                    "id=lga",
                                    "tagname=div");
                }
            }
            
            public HtmlDiv SbIfc0Div
            {
                get
                {
                    return Get<HtmlDiv>(
                                    "id=sb_ifc0",
                                    "tagname=div");
                }
            }
            
            public HtmlInputText LstIbText
            {
                get
                {
                    return Get<HtmlInputText>(
                                    "id=lst-ib",
                                    "tagname=input");
                }
            }
            
            /// <summary>
            /// These fields repeat the find strings of the element properties above. Edit both
            /// together, or Expressions and the properties will point at different elements.
            /// </summary>
            public class ExpressionDefinitions
            {
                public HtmlFindExpression LgaDiv = new HtmlFindExpression(
                                    "id=lga",
                                    "tagname=div");

                public HtmlFindExpression SbIfc0Div = new HtmlFindExpression(
                                    "id=sb_ifc0",
                                    "tagname=div");

                public HtmlFindExpression LstIbText = new HtmlFindExpression(
                                    "id=lst-ib",
                                    "tagname=input");
            }
        }
        
        public class JenkinsBuscarConGooglePage: HtmlPage
        {
            public JenkinsBuscarConGooglePage(string url, Find find): base(url, find)
            {
            }
            
            public ExpressionDefinitions Expressions
            {
                get
                {
                    // A fresh instance is returned on each read, so changing its public fields
                    // affects only that copy.
                    return new ExpressionDefinitions();
                }
            }
            
            public HtmlDiv Div
            {
                get
                {
                    // The "|" separator chains the search. It first finds the element with id
                    // searchform, then looks inside it for the div at tag index 97. The result
                    // therefore depends on the layout inside that form.
                    return Get<HtmlDiv>(
                                    "id=searchform",
                                    "|",
                                    "tagIndex=div:97");
                }
            }
            
            public HtmlInputText LstIbText
            {
                get
                {
                    return Get<HtmlInputText>(
                                    "id=lst-ib",
                                    "tagname=input");
                }
            }
            
            public HtmlDiv RcntDiv
            {
                get
                {
                    return Get<HtmlDiv>(
                                    "id=rcnt",
                                    "tagname=div");
                }
            }
            
            public HtmlImage Uid0Image
            {
                get
                {
                    return Get<HtmlImage>(
                                    "id=uid_0",
                                    "tagname=img");
                }
            }
            
            public class ExpressionDefinitions
            {
                /// <summary>
                /// Must stay identical to the chained expression used by the Div property.
                /// </summary>
                public HtmlFindExpression Div = new HtmlFindExpression(
                                    "id=searchform",
                                    "|",
                                    "tagIndex=div:97");

                public HtmlFindExpression LstIbText = new HtmlFindExpression(
                                    "id=lst-ib",
                                    "tagname=input");

                public HtmlFindExpression RcntDiv = new HtmlFindExpression(
                                    "id=rcnt",
                                    "tagname=div");

                /// <summary>
                /// Matches the Uid0Image property. A change to the id or tag must be made in both
                /// places.
                /// </summary>
                public HtmlFindExpression Uid0Image = new HtmlFindExpression(
                                    "id=uid_0",
                                    "tagname=img");
            }
        }
    }
}
