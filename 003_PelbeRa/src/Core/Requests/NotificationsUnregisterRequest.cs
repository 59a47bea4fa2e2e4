using Newtonsoft.Json;
using System;
using System.Linq;

namespace PelbeRa.Core.Requests
{
    /// <summary>
    /// Request to unregister a device from push notifications
    /// </summary>
    public class NotificationsUnregisterRequest : BaseRequest
    {
        /// <summary>
        /// Push notification registration id of the device
        /// </summary>
        [JsonProperty("registrationId")]
        public string RegistrationId { get; set; }

        /// <summary>
        /// Overrides Validate to require a registration id in addition to the base checks.
        /// </summary>
        public override void Validate()
        {
            //Do nested validations
            base.Validate();

            // Both null and empty string are rejected.
            if (string.IsNullOrEmpty(RegistrationId))
            {
                throw new ArgumentException("RegistrationId is required for this operation");
            }
        }
    }
}
