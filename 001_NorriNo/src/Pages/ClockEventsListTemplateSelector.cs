/*
 * Picks a cell template for each item of a clock-events list, so day-header view models show as
 * header cells and clock-event view models as event cells.
 */
using Xamarin.Forms;
using NorriNo.Views;
using NorriNo.ViewModels;
namespace NorriNo.Pages
{
    public class ClockEventsListTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _dayHeaderDataTemplate;
        private readonly DataTemplate _clockEventDataTemplate;

        /// <summary>
        /// Both templates are built once here and reused for every item.
        /// </summary>
        public ClockEventsListTemplateSelector() : base()
        {
            _dayHeaderDataTemplate = new DataTemplate(typeof(ClockEventsDayHeaderCell));
            _clockEventDataTemplate = new DataTemplate(typeof(ClockEventCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null) return null;
            // The types must match exactly, so a subclass of either view model gets null.
            if (item.GetType() == typeof(ClockEventsListDayHeaderViewModel)) return _dayHeaderDataTemplate;
            if (item.GetType() == typeof(ClockEventViewModel)) return _clockEventDataTemplate;
            return null;
        }
    }
}
