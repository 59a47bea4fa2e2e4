/*
 * Backs a modal form for creating a service item. Its bindable properties hold the user's input.
 * SaveCommand validates that input, builds an AddServiceItemRequest, sends it through
 * NorriNoService, clears the fields and shows a success message whose callback hands the created
 * item to the constructor's action. CancelCommand pops the modal from ViewPage's navigation stack.
 * Service errors are sent to NotificationCenter under "Error" rather than shown on this page.
 */
using System;
using System.Windows.Input;
using NorriNo.Business;
using NorriNo.Pages;
using NorriNo.Toolkit;
using PelbeRa.Core.Models;
using PelbeRa.Core.Requests;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public class AddServiceItemFormViewModel : BaseContentViewModel
    {
        string serviceItemName;
        string serviceItemCode;
        string serviceItemDescription;
        bool isCheckedOTExempt;

        /// <summary>
        /// Receives the created ServiceItem. It may be null, in which case nothing is notified.
        /// </summary>
        Action<ServiceItem> _serviceItemCreatedAction;

        public AddServiceItemFormViewModel(VCContentPage viewPage, Action<ServiceItem> serviceItemCreatedAction)
        {
            ViewPage = viewPage;

            _serviceItemCreatedAction = serviceItemCreatedAction;

            // This flag is set only here and is never changed afterward, so the callback depends
            // only on whether an action was supplied.
            IsSelectionEvent = true;
        }

        public VCContentPage ViewPage { get; set; }

        /// <summary>
        /// A new Command is created on every read of this getter.
        /// </summary>
        public ICommand SaveCommand { get { return new Command(saveCommandAsync); } }

        public ICommand CancelCommand { get { return new Command(cancelCommandAsync); } }

        private bool IsSelectionEvent { get; set; }

        public string ServiceItemName
        {
            get { return serviceItemName; }
            set { SetProperty(ref serviceItemName, value); }
        }

        public string ServiceItemCode
        {
            get { return serviceItemCode; }
            set { SetProperty(ref serviceItemCode, value); }
        }

        public string ServiceItemDescription
        {
            get { return serviceItemDescription; }
            set { SetProperty(ref serviceItemDescription, value); }
        }

        public bool IsCheckedOTExempt
        {
            get { return isCheckedOTExempt; }
            set { SetProperty(ref isCheckedOTExempt, value); }
        }

        /// <summary>
        /// The name is required. The code is optional, but when present it must parse as an int:
        /// "42" passes, "4a" fails, and an empty code passes. ShowMessage is not awaited, so false
        /// is returned while the message is still on screen.
        /// </summary>
        private bool CheckIsValidFormData()
        {
            if (string.IsNullOrEmpty(this.ServiceItemName))
            {
                this.ShowMessage(this.ViewPage, "Error", "Service item name is required", "OK", () =>
                {

                });
                return false;
            }

            if (!string.IsNullOrEmpty(this.ServiceItemCode) && !int.TryParse(this.ServiceItemCode, out int code))
            {
                this.ShowMessage(this.ViewPage, "Error", "Please enter service item code number only", "OK", () =>
                {

                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns before any loading text is shown if validation fails.
        /// </summary>
        private async void saveCommandAsync()
        {
            if (!this.CheckIsValidFormData())
            {
                return;
            }

            this.ShowLoadingText("Please wait... Service item adding...");

            AddServiceItemRequest input = new AddServiceItemRequest();
            input.Name = this.ServiceItemName;
            input.Description = this.ServiceItemDescription;
            // A null description is sent as an empty string.
            if (!string.IsNullOrEmpty(this.ServiceItemDescription))
            {
                input.Description = this.ServiceItemDescription;
            }
            else
            {
                input.Description = "";
            }
            // The code stays a string in this request, and an empty or null code is sent as "".
            if (!string.IsNullOrEmpty(this.ServiceItemCode))
            {
                input.ServiceItemCode = this.ServiceItemCode;
            }
            else
            {
                input.ServiceItemCode = "";
            }
            // A new item is created active and with no parent.
            input.Status = "active";
            input.ParentGuid = null;
            input.OtExempt = this.IsCheckedOTExempt;

            try
            {
                var serviceItem = await NorriNoService.Instance.AddServiceItemForm(input);

                // The fields are reset only after the service call returns, so a failed save keeps
                // what the user typed.
                this.ServiceItemName = "";
                this.ServiceItemCode = "";
                this.ServiceItemDescription = "";
                this.IsCheckedOTExempt = false;

                this.HideLoadingText();

                // The success message is marshalled to the main thread. The created item reaches
                // the caller's action through ShowMessage's callback.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.ShowMessage(this.ViewPage, "Success", "New service item added successfully.", "OK", () =>
                    {
                        if (this.IsSelectionEvent && this._serviceItemCreatedAction != null)
                        {
                            _serviceItemCreatedAction(serviceItem);
                        }
                    });
                });
            }
            catch (Exception e)
            {
                // The loading text is hidden on the error path as well, before the exception is
                // forwarded.
                this.HideLoadingText();
                NotificationCenter.Send("Error", e);
            }
        }

        private async void cancelCommandAsync()
        {
            await this.ViewPage.Navigation.PopModalAsync();
        }
    }
}
