/*
 * Page that shows a title and a description formatted by AppHelper.FormatDescription, and removes
 * itself from the modal stack when closed.
 */
using System;
using NorriNo.Helpers;
using Xamarin.Forms;

namespace NorriNo.Controls
{
    public partial class ItemDescriptionPage : ContentPage
    {
        public ItemDescriptionPage(String title, String description)
        {
            InitializeComponent();
            Title = title;
            Content = AppHelper.FormatDescription(description);
        }

        void OnCloseClicked(object sender, EventArgs args)
        {
            // Skips the pop when the modal stack is empty, so the pop runs only when there is a
            // page to remove.
            if (Navigation.ModalStack.Count == 0)
                return;
            Navigation.PopModalAsync();
        }
    }
}
