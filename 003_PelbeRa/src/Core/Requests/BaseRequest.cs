/*
 * Root of every request: holds a domain, an auth token and a retry count, and checks that the
 * first two are present.
 */
using Newtonsoft.Json;
using System;

namespace PelbeRa.Core.Requests
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BaseRequest
    {
        /// <summary>
        /// These three carry no JsonProperty under opt-in serialization, so they stay out of the
        /// request body.
        /// </summary>
        public string Domain { get; set; }
        public Guid? AuthToken { get; set; }
        public int Retries { get; set; }

        public virtual void Validate()
        {
            if (string.IsNullOrEmpty(this.Domain))
            {
                throw new ArgumentException("Domain is required for this operation");
            }
            if (!this.AuthToken.HasValue)
            {
                throw new ArgumentException("AuthToken is required for this operation");
            }
        }
    }
}
