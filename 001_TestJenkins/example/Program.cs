using System;
using System.IO;
using ArtOfTest.WebAii.Controls.HtmlControls;
using ArtOfTest.WebAii.Core;
using TestJenkins;

// Does the automation framework's part: starts the manager and its browser, then loads local
// copies of the two recorded pages in turn and prints what the page objects find on each.
var manager = new Manager();
manager.LaunchNewBrowser();
var pages = new Pages(manager);
var applications = new Applications(manager);
string folder = Path.Combine(AppContext.BaseDirectory, "pages");

manager.ActiveBrowser.NavigateTo(Path.Combine(folder, "start.html"));
var google = pages.Google;
Console.WriteLine(google.Url + " (local copy: start.html)");
Print("LgaDiv", google.LgaDiv);
Print("SbIfc0Div", google.SbIfc0Div);
Print("LstIbText", google.LstIbText);

manager.ActiveBrowser.NavigateTo(Path.Combine(folder, "results.html"));
var results = pages.JenkinsBuscarConGoogle;
Console.WriteLine(results.Url + " (local copy: results.html)");
Print("Div", results.Div);
Print("LstIbText", results.LstIbText);
Print("RcntDiv", results.RcntDiv);
Print("Uid0Image", results.Uid0Image);

static void Print(string name, HtmlControl control)
{
    Console.WriteLine("  " + name + ": " + (control == null
        ? "not found"
        : "<" + control.TagName + " id=\"" + control.Id + "\"> " + control.InnerText.Trim()));
}
