/*
 * Chooses the list row template for each notification from its Template string: "loading" and
 * "offline" get their own templates, and anything else gets DefaultTemplate.
 */
using Xamarin.Forms;
using NorriNo.ViewModels;

namespace NorriNo.Pages
{
    public class NotificationTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public DataTemplate LoadingTemplate { get; set; }
        public DataTemplate OfflineTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Every item must be a NotificationItem, since any other type makes this cast throw.
            var notification = (NotificationViewModel.NotificationItem)item;
            switch (notification.Template)
            {
                case "loading":
                    return LoadingTemplate;
                case "offline":
                    return OfflineTemplate;
                // A null or unrecognised Template string also lands here.
                default:
                    return DefaultTemplate;

            }
        }
    }
}
