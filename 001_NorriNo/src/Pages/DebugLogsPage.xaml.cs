/*
 * Builds a compiled XAML page whose bindings resolve against a fresh DebugLogsViewModel instance.
 */
using NorriNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DebugLogsPage : ContentPage
	{
		public DebugLogsPage()
		{
			InitializeComponent();
			BindingContext = new DebugLogsViewModel();
		}
	}
}
