/*
 * Subclasses Entry with an empty constructor that sets no keyboard or property.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCEntryEmail : Entry
    {
        public VCEntryEmail()
        {
            
        }
    }
}
