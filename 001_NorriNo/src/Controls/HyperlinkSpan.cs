using Xamarin.Forms;

namespace NorriNo.Controls
{
    /// <summary>
    /// Underlined link text; a tap opens Url in the device's browser.
    /// </summary>
    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkSpan), null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (!string.IsNullOrEmpty(Url))
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(Url);
                    }
                })
            });
        }
    }
}
