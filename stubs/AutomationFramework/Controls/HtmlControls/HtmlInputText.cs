// Stand-in for the automation framework's control of the same name.
namespace ArtOfTest.WebAii.Controls.HtmlControls
{
    public class HtmlInputText : HtmlControl
    {
    }
}
