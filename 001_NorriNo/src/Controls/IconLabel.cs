using Xamarin.Forms;

namespace NorriNo.Controls
{
    /// <summary>
    /// Label whose text is an icon-font character (the menu's icons).
    /// </summary>
    public class IconLabel : Label
    {
        public const string IconFontFamily = "FontAwesome";

        public IconLabel()
        {
            FontFamily = IconFontFamily;
        }
    }
}
