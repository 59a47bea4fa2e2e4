/*
 * Backs a modal form for adding a job. SaveCommand validates the bound name and code, converts the
 * code to an int, fills an AddJobFormRequest and submits it through NorriNoService. After the call
 * it clears the form. When a job comes back, it shows a success message whose callback passes the
 * job to the constructor's action. CancelCommand pops the modal, and errors go to
 * NotificationCenter under "Error".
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
    public class AddjobFormViewModel : BaseContentViewModel
    {
        string jobName;
        string jobCode;
        string jobDescription;
        bool isCheckedOTExempt;

        /// <summary>
        /// Receives the created Job. It may be null, in which case nothing is notified.
        /// </summary>
        Action<Job> _jobCreatedAction;

        public AddjobFormViewModel(VCContentPage viewPage, Action<Job> jobCreatedAction)
        {
            ViewPage = viewPage;

            _jobCreatedAction = jobCreatedAction;

            // This flag is set only here and is not changed later in this class.
            IsSelectionJob = true;
        }

        public VCContentPage ViewPage { get; set; }

        /// <summary>
        /// A new Command is created on every read of this getter.
        /// </summary>
        public ICommand SaveCommand { get { return new Command(saveCommandAsync); } }

        public ICommand CancelCommand { get { return new Command(cancelCommandAsync); } }

        private bool IsSelectionJob { get; set; }

        public string JobName
        {
            get { return jobName; }
            set { SetProperty(ref jobName, value); }
        }

        public string JobCode
        {
            get { return jobCode; }
            set { SetProperty(ref jobCode, value); }
        }

        public string JobDescription
        {
            get { return jobDescription; }
            set { SetProperty(ref jobDescription, value); }
        }

        public bool IsCheckedOTExempt
        {
            get { return isCheckedOTExempt; }
            set { SetProperty(ref isCheckedOTExempt, value); }
        }

        /// <summary>
        /// The name is required. The code may be empty, but when present it must parse as an int,
        /// so "7" is accepted and "7b" is rejected. ShowMessage is not awaited, so false is
        /// returned while the message shows.
        /// </summary>
        private bool CheckIsValidFormData()
        {
            if (string.IsNullOrEmpty(this.JobName))
            {
                this.ShowMessage(this.ViewPage, "Error", "Job name is required", "OK", () =>
                {

                });
                return false;
            }

            if (!string.IsNullOrEmpty(this.JobCode) && !int.TryParse(this.JobCode, out int code))
            {
                this.ShowMessage(this.ViewPage, "Error", "Please enter job code number only", "OK", () =>
                {

                });
                return false;
            }

            return true;
        }

        private async void saveCommandAsync()
        {
            if (!this.CheckIsValidFormData())
            {
                return;
            }

            this.ShowLoadingText("Please wait... Job adding...");

            AddJobFormRequest input = new AddJobFormRequest();
            input.Name = this.JobName;
            // A null or empty description is sent as "".
            if (!string.IsNullOrEmpty(this.JobDescription))
            {
                input.Description = this.JobDescription;
            }
            else
            {
                input.Description = "";
            }
            if (!string.IsNullOrEmpty(this.JobCode))
            {
                // Validation has already accepted this text as an int, for example "12" becomes
                // 12.
                int code = int.Parse(this.JobCode);
                input.Code = code;
            }
            else
            {
                // An empty code is sent as null rather than 0.
                input.Code = null;
            }
            // A new job is created active, with no access control, no parent and no access lists.
            input.Status = "active";
            input.AccessControl = "none";
            input.ParentGuid = null;
            input.EmployeeAccessList = null;
            input.GroupAccessList = null;
            input.OtExempt = this.IsCheckedOTExempt;

            try
            {
                var job = await NorriNoService.Instance.AddJobForm(input);

                // The form is cleared once the service returns, even when the result is null.
                this.JobName = "";
                this.JobCode = "";
                this.JobDescription = "";
                this.IsCheckedOTExempt = false;

                this.HideLoadingText();

                // A null job gets no success message and no callback, so the user sees only the
                // cleared form.
                if (job != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.ShowMessage(this.ViewPage, "Success", "New job added successfully.", "OK", () =>
                        {
                            if (this.IsSelectionJob && this._jobCreatedAction != null)
                            {
                                _jobCreatedAction(job);
                            }
                        });
                    });
                }
            }
            catch (Exception e)
            {
                // On failure the input fields are left unchanged and only the loading text is
                // hidden.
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
