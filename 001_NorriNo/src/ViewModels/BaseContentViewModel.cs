/*
 * Adds the loading overlay state shared by content screens. ShowLoadingText sets the text and then
 * raises IsLoading, and IsLoading disables navigation for as long as it stays true.
 * HideLoadingText only clears the flag, leaving the last text in place.
 */
using NorriNo.Business;
using NorriNo.Toolkit;

namespace NorriNo.ViewModels
{
    public abstract class BaseContentViewModel : BaseViewModel
    {
        protected bool _isLoading = false;
        public virtual bool IsLoading { 
            get { 
                return _isLoading; 
            } 
            set { 
                SetProperty(ref _isLoading, value);
                Navigation.DisableNavigation = _isLoading;
            } 
        }

        protected string _loadingText;
        public string LoadingText { get { return _loadingText; } set { SetProperty(ref _loadingText, value); } }

        /// <summary>
        /// Text is set before IsLoading so the overlay is raised with the new message already in
        /// place.
        /// </summary>
        protected void ShowLoadingText(string text)
        {
            Logger.LogInfo("Showing loading overlay: {0}", text);
            LoadingText = text;
            IsLoading = true;
        }

        protected void ChangeLoadingText(string text)
        {
            LoadingText = text;
        }

        protected void HideLoadingText()
        {
            IsLoading = false;
        }

        /// <summary>
        /// Empty hooks. BaseClockInOutViewModel.Initialize calls SubscribeNotifications.
        /// </summary>
        public virtual void SubscribeNotifications()
        {
        }

        public virtual void UnsubscribeNotifications()
        {
        }
    }
}
