/*
 * Drives a browser through the page object classes against small HTML pages written to a temporary
 * file. Each test writes the markup and navigates to it. It then checks that the page properties,
 * and the find expressions behind them, reach the expected elements, or give null when an element
 * is missing or of another tag.
 */
using System.IO;
using System.Linq;
using ArtOfTest.WebAii.Controls.HtmlControls;
using ArtOfTest.WebAii.Core;
using TestJenkins;
using Xunit;

namespace Tests.TestJenkins
{
    public class PagesTests
    {
        private readonly Manager _manager = new Manager();

        public PagesTests()
        {
            // Each test instance launches its own browser before any page is opened.
            _manager.LaunchNewBrowser();
        }

        private void Open(string body)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<html><body>" + body + "</body></html>");
            _manager.ActiveBrowser.NavigateTo(path);
            // The temporary file is removed once NavigateTo returns; the assertions work on the
            // page that was already loaded.
            File.Delete(path);
        }

        [Fact]
        public void StartPageFindsItsElements()
        {
            Open("<div id='lga'>logo</div><form><div id='sb_ifc0'><input id='lst-ib' type='text'></div></form>");
            new Applications(_manager);
            var google = new Pages(_manager).Google;

            Assert.Equal("logo", google.LgaDiv.InnerText);
            Assert.Equal("sb_ifc0", google.SbIfc0Div.Id);
            Assert.Equal("input", google.LstIbText.TagName);
            // Besides the element properties, each entry in Expressions finds the same element
            // through Find.ByExpression.
            Assert.Equal("lst-ib", _manager.ActiveBrowser.Find.ByExpression<HtmlInputText>(google.Expressions.LstIbText).Id);
            Assert.Equal("lga", _manager.ActiveBrowser.Find.ByExpression<HtmlDiv>(google.Expressions.LgaDiv).Id);
            Assert.Equal("sb_ifc0", _manager.ActiveBrowser.Find.ByExpression<HtmlDiv>(google.Expressions.SbIfc0Div).Id);
        }

        [Fact]
        public void ResultsPageChainsFromSearchForm()
        {
            string divs = string.Concat(Enumerable.Repeat("<div></div>", 97));
            Open("<div></div><div></div><div id='searchform'><input id='lst-ib'>" + divs + "<div id='tools'></div></div>"
                 + "<div id='rcnt'><img id='uid_0'></div>");
            var results = new Pages(_manager).JenkinsBuscarConGoogle;

            // Div is the tools div that sits inside searchform after the input and the run of
            // empty divs.
            Assert.Equal("tools", results.Div.Id);
            Assert.Equal("tools", _manager.ActiveBrowser.Find.ByExpression<HtmlDiv>(results.Expressions.Div).Id);
            Assert.Equal("lst-ib", results.LstIbText.Id);
            Assert.Equal("rcnt", results.RcntDiv.Id);
            Assert.Equal("img", results.Uid0Image.TagName);
            Assert.Equal("uid_0", _manager.ActiveBrowser.Find.ByExpression<HtmlImage>(results.Expressions.Uid0Image).Id);
        }

        [Fact]
        public void SearchThatMatchesNothingFindsNothing()
        {
            // lga is a span rather than a div, and searchform holds no tools div, so each lookup
            // returns null instead of throwing.
            Open("<span id='lga'></span><div id='searchform'><div></div></div>");
            var pages = new Pages(_manager);

            Assert.Null(pages.Google.LgaDiv);
            Assert.Null(pages.Google.LstIbText);
            Assert.Null(pages.JenkinsBuscarConGoogle.Div);
        }
    }
}
