/*
 * Keeps the WebAii Manager handed in at construction, which is the only state this class holds.
 */
namespace TestJenkins
{
    using ArtOfTest.WebAii.Core;
    using ArtOfTest.WebAii.TestTemplates;
    using ArtOfTest.WebAii.Win32.Dialogs;

    public class Applications 
    {
        private Manager _manager;
        
        public Applications(Manager manager)
        {
            _manager = manager;
        }
    }
}
