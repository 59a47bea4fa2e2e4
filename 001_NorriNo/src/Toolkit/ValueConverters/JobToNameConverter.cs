/*
 * Shows a Job by its display text, using the job display format from the current account's
 * settings. Anything that is not a Job, including null, becomes "None".
 */
using System;
using PelbeRa.Core.Models;
using NorriNo.Business;
using Xamarin.Forms;

namespace NorriNo.Toolkit.ValueConverters
{
    public class JobToNameConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(!(value is Job job))
                return "None";
            
            // A current account with settings must exist whenever a Job is bound, because this
            // chain is read on every conversion.
            return job.GetDisplayValue(AccountManager.Instance.CurrentAccount.OrgCon.Settings.JobDisplayFormat);
        }
        
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
