/*
 * Builds the page from its XAML, then binds it to a fresh FeedbackViewModel.
 */
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    public partial class FeedbackPage : VCContentPage
    {
        public FeedbackPage()
        {
            InitializeComponent();
            BindingContext = new FeedbackViewModel();
        }
    }
}
