using Xamarin.Forms;

namespace NorriNo.Controls
{
    /// <summary>
    /// Underlined link text; a tap opens Url inside the app, titled with the span's text.
    /// </summary>
    public class InternalLinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(InternalLinkSpan), null);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public InternalLinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Color.Blue;
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (!string.IsNullOrEmpty(Url))
                    {
                        await NorriNo.Business.Navigation.NavigateToWebPage(Text, Url);
                    }
                })
            });
        }
    }
}
