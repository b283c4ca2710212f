// Stand-in for the automation framework's test manager, which drives real browsers: this one
// holds a single stand-in browser that reads local HTML files.
namespace ArtOfTest.WebAii.Core
{
    public class Manager
    {
        public Browser ActiveBrowser { get; private set; }

        public void LaunchNewBrowser()
        {
            ActiveBrowser = new Browser();
        }
    }
}
