/*
 * Entry whose only change is setting the keyboard return key to Done.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCEntry : Entry
    {
        public VCEntry()
        {
            ReturnType = ReturnType.Done;
        }

    }
}
