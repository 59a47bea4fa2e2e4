/*
 * Job-entry form page: it binds a view model that is given the page and a callback taking a Job,
 * then adds a close toolbar button that dismisses the page.
 */
using NorriNo.ViewModels;
using System;
using PelbeRa.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorriNo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddJobFormPage : VCContentPage
    {
        AddjobFormViewModel addjobFormViewModel;

        public AddJobFormPage(Action<Job> jobCreatedAction)
        {
            InitializeComponent();

            this.addjobFormViewModel = new AddjobFormViewModel(this, jobCreatedAction);
            BindingContext = this.addjobFormViewModel;

            SetToolbarIcon();
        }

        void OnCloseButtonClicked(object sender, EventArgs args)
        {
            // When the modal stack is empty, a close tap does nothing instead of trying to pop.
            if (Navigation.ModalStack.Count == 0)
                return;

            // The pop is not awaited, so the handler returns before the page finishes closing.
            Navigation.PopModalAsync();
        }

        void SetToolbarIcon()
        {
            var closeButton = new ToolbarItem()
            {
                Text = "close",
                IconImageSource = "ic_close_white.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };

            closeButton.Clicked += OnCloseButtonClicked;
            ToolbarItems.Add(closeButton);
        }
    }
}
