/*
 * Login request carrying a username, a password and the org config version the client holds,
 * written as user, password and organizationConfig.
 */
using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
    [JsonObject(MemberSerialization.OptIn)]
    public class AuthRequest : BaseRequest
    {
        [JsonProperty("user")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("organizationConfig")]
        public int OrganizationConfigVersion { get; set; }

        /// <summary>
        /// Does not call base.Validate, so Domain and AuthToken go unchecked here; a null or empty
        /// username throws first, then the password is checked.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(this.Username))
            {
                throw new ArgumentException("Username is required for this operation");
            }

            if (string.IsNullOrEmpty(this.Password))
            {
                throw new ArgumentException("Password is required for this operation");
            }
        }
    }
}
