/*
 * Subclasses the Forms WebView with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCWebView : WebView
    {
        public VCWebView()
        {
            
        }
    }
}
