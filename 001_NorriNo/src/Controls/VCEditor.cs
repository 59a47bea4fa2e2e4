/*
 * Editor that asks for a new measure whenever its text changes.
 */
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public class VCEditor : Editor
    {
        public VCEditor()
        {
            TextChanged += OnTextChanged;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Triggers a fresh layout pass so the editor's size can follow its text.
            InvalidateMeasure();
        }
    }
}
