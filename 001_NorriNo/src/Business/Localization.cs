/*
 * Returns fixed user-facing text for a key. Only "OFFLINE_NOT_ENABLED" is known, and any other
 * key, including null, returns "Unknown string".
 */
using System;

namespace NorriNo.Business
{
    public class Localization
    {
        public Localization()
        {
        }

        public static String get(string key)
        {
            if (key == "OFFLINE_NOT_ENABLED")
            {
                return "Unable to connect to the internet.  Please check your connectivity and try again or enable the Offline Clock feature.";
            }

            return "Unknown string";
        }
    }
}
