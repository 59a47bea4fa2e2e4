/*
 * Reads and writes the app's environment name through the cross-platform settings plugin. When
 * nothing has been saved, it falls back to "Production".
 */
using System;
using System.Collections.Generic;

namespace NorriNo.Business
{
    public static class Settings
    {
        private static readonly string EnvironmentDefault = "Production";

        private const string EnvironmentKey = "settings_environment";

        //Get and set local app settings and pref
        private static Plugin.Settings.Abstractions.ISettings AppSettings
        {
            get
            {
                return Plugin.Settings.CrossSettings.Current;
            }
        }

        public static string Environment
        {
            get
            {
                // Returns the default without saving it, so the stored key stays absent until the
                // setter runs.
                return AppSettings.GetValueOrDefault(EnvironmentKey, EnvironmentDefault);
            }
            set
            {
                AppSettings.AddOrUpdateValue(EnvironmentKey, value);
            }
        }
    }
}
