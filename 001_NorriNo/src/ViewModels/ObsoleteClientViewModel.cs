/*
 * Shows the installed app version and offers a command that opens the upgrade link given to the
 * constructor in an outside app. A failed launch is logged and reported as an error notification.
 * The command can't run while IsLoading is true, and the IsLoading override re-queries that state
 * on every change.
 */
using System ;
using System.Windows.Input;

using Xamarin.Essentials ;
using Xamarin.Forms ;

using NorriNo.Business;
using NorriNo.Models ;

using PelbeRa.Core.Exceptions ;

namespace NorriNo.ViewModels
{
  public class ObsoleteClientViewModel : BaseContentViewModel
  {

    #region Properties

    private string _versionText;
    public string VersionText
    {
      get { return _versionText; }
      set { SetProperty(ref _versionText, value); }
    }
    #endregion


    #region Commands
    public ICommand GoToAppStoreCommand { get; private set; }

    #endregion

    /// <summary>
    /// Setting IsLoading also re-evaluates GoToAppStoreCommand's CanExecute, so a bound button is
    /// disabled and enabled again as the flag changes.
    /// </summary>
    public override bool IsLoading
    {
      get
      {
        return base.IsLoading;
      }
      set
      {
        base.IsLoading = value;
        ((Command)GoToAppStoreCommand).ChangeCanExecute();
      }
    }

    public ObsoleteClientViewModel(string upgradeURL)
    {

      IPlatformInfo platformInfo = DependencyService.Get<IPlatformInfo>();

      VersionText = "Current Version: " + platformInfo.GetAppVersion();

      GoToAppStoreCommand = new Command(
        async () =>
        {
          // IsLoading is raised before the launch and cleared after the try/catch, so the command
          // can't be started twice at once and is re-enabled even when OpenAsync throws.
          IsLoading = true;
          try {
            await Launcher.OpenAsync(upgradeURL);
          } catch (Exception ex) {
            Toolkit.Logger.LogError("Exception while attemping to Xamarin.Essentials.Launcher.OpenAsync");
            Toolkit.Logger.LogException(ex);
            Toolkit.NotificationCenter.Send(
              "Error",
              new Toolkit.ExceptionNotification(new OpenUriException("Unable to find an appropriate application to load update link."))
              {
                OnCompleted = () => { }
              }
            );
          }
          IsLoading = false;
        },
        () => { return !IsLoading; }
      );
    }
  }
}
