using System;
using System.Collections.Generic;
using NorriNo.Business;
using NorriNo.Controls;
using NorriNo.Helpers;
using NorriNo.Pages;
using PelbeRa;
using static NorriNo.Controls.ItemSearchPage;

namespace NorriNo.ViewModels
{
    /// <summary>
    /// Job/Service Item Info: lists the company's jobs and service items for viewing, the ones
    /// the company uses.
    /// </summary>
    public class InfoViewModel : BaseViewModel
    {
        public List<InfoItemList> Items { get; } = new List<InfoItemList>();

        public InfoViewModel()
        {
            var orgCon = AccountManager.Instance.CurrentAccount?.OrgCon;
            if (orgCon == null)
            {
                return;
            }

            if (orgCon.GetJobSetting() != JobSetting.Disabled)
            {
                Items.Add(new InfoItemList
                {
                    Name = "Jobs",
                    Detail = "View job information",
                    Action = async () =>
                    {
                        var items = new List<SearchableItem>();
                        AppHelper.BuildAvailableJobList(items, null, true, false);
                        await ShowItems(items, "View Job", "Job");
                    }
                });
            }

            if (orgCon.ServiceItemSetting != ServiceItemSetting.Disabled)
            {
                Items.Add(new InfoItemList
                {
                    Name = "Service Items",
                    Detail = "View service item information",
                    Action = async () =>
                    {
                        var items = new List<SearchableItem>();
                        AppHelper.BuildAvailableServiceItemList(items, null, null, true, false, false);
                        await ShowItems(items, "View Service Item", "Service");
                    }
                });
            }
        }

        /// <summary>
        /// Tapping an item shows its description.
        /// </summary>
        async System.Threading.Tasks.Task ShowItems(List<SearchableItem> items, string title, string type)
        {
            if (SetBusy() == false)
                return;

            var itemSearchPage = new ItemSearchPage(items,
                (item) =>
                {
                    if (item.ShowDescriptionCommand.CanExecute(null))
                        item.ShowDescriptionCommand.Execute(null);
                },
                type)
            {
                Title = title
            };

            await Navigation.PushModalAsync(new VCNavigationPage(itemSearchPage));

            ClearBusy();
        }

        /// <summary>
        /// Plain auto-properties, as in AboutViewModel's list items.
        /// </summary>
        public class InfoItemList : BaseViewModel
        {
            public string Name { get; set; }
            public string Detail { get; set; }
            public Action Action { get; set; }
        }
    }
}
