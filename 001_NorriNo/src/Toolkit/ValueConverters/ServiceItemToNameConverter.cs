/*
 * Shows a ServiceItem by its display text, using the service item display format from the current
 * account's settings. Anything that is not a ServiceItem, including null, becomes "None".
 */
using System;
using PelbeRa.Core.Models;
using NorriNo.Business;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class ServiceItemToNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(!(value is ServiceItem serviceItem))
                return "None";
            
            // Requires a current account with settings whenever a ServiceItem is bound, because
            // the format is read on each conversion.
            return serviceItem.GetDisplayValue(AccountManager.Instance.CurrentAccount.OrgCon.Settings.ServiceItemDisplayFormat);
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
