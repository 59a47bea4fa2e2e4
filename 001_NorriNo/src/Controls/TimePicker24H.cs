/*
 * Subclasses the Forms TimePicker without adding any state or behaviour.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class TimePicker24H : TimePicker
    {
        public TimePicker24H() : base()
        {
        }
    }
}
