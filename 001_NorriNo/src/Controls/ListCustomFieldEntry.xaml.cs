/*
 * A StackLayout whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListCustomFieldEntry : StackLayout
	{
		public ListCustomFieldEntry ()
		{
			InitializeComponent ();
		}
	}
}
