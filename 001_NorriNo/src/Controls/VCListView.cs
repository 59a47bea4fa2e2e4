/*
 * Subclasses the Forms ListView without adding any members or behaviour.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCListView : ListView
    {
        public VCListView()
        {
        }
    }
}
