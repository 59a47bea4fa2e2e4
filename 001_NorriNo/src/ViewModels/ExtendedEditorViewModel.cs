/*
 * Backs a labelled editor with a character counter. Setting EditorValue or CharLimit recomputes
 * EditorCharsLeft through UpdateCharsLeft, which formats the remaining count into a localized
 * label. The other properties only raise change notifications; IsEnabled starts true, while
 * IsVisible and CharsLeftVisible start false.
 */
using NorriNo.Resx;

namespace NorriNo.ViewModels
{
    public class ExtendedEditorViewModel : BaseViewModel
    {
        #region Public Properties

        public string EditorLabel
        {
            get { return _editorLabel; }
            set { SetProperty(ref _editorLabel, value); }
        }

        public string EditorValue
        {
            get { return _editorValue; }
            set 
            { 
                SetProperty(ref _editorValue, value);
                UpdateCharsLeft();
            }
        }

        public string EditorCharsLeft
        {
            get { return _editorCharsLeft; }
            set { SetProperty(ref _editorCharsLeft, value); }
        }

        public int CharLimit
        {
            get { return _charLimit; }
            set 
            { 
                SetProperty(ref _charLimit, value);
                UpdateCharsLeft();
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public bool CharsLeftVisible
        {
            get { return _charsLeftVisible; }
            set { SetProperty(ref _charsLeftVisible, value); }
        }

        #endregion

        /// <summary>
        /// The remaining count is CharLimit minus the text length, with null or empty text counting
        /// as 0. For example, a limit of 200 with 45 characters gives 155, and 210 characters gives
        /// -10, because nothing clamps the count or trims the text.
        /// </summary>
        private void UpdateCharsLeft()
        {
            int charsLeft = CharLimit;

            if(!string.IsNullOrEmpty(EditorValue))
            {
                charsLeft -= EditorValue.Length;
            }

            EditorCharsLeft = string.Format(AppResources.ExtendedEditorCharsLeftLabel, charsLeft);
        }

        #region Private Properties

        private string _editorLabel;
        private string _editorValue;
        private string _editorCharsLeft;
        private int _charLimit;
        private bool _isEnabled = true;
        private bool _isVisible;
        private bool _charsLeftVisible;

		#endregion

	}
}
