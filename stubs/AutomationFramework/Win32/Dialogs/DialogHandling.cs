// Stand-in for the automation framework's namespace of browser dialog handlers, which recorded
// tests import. The stand-in browser opens no dialogs, so the namespace holds nothing to call.
namespace ArtOfTest.WebAii.Win32.Dialogs
{
    internal static class DialogHandling
    {
    }
}
