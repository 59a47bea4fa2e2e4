using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Core.Validators;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to send user feedback
	/// </summary>
	sealed public class SendFeedbackRequest : BaseRequest
	{
		/// <summary>
		/// Optional employee Guid
		/// </summary>
		[JsonProperty("employeeGuid", NullValueHandling = NullValueHandling.Ignore)]
		public Guid? EmployeeGuid { get; set; }

		/// <summary>
		/// Optional feedback message
		/// </summary>
		[JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
		public String Message { get; set; }

		/// <summary>
		/// Optional log entries
		/// </summary>
		[JsonProperty("logs")]
		public List<LogEntry> Logs { get; set; }

		/// <summary>
		/// Logs starts empty so Validate can read Count without a null check unless a caller
		/// assigns null.
		/// </summary>
		public SendFeedbackRequest()
		{
			Logs = new List<LogEntry>();
		}

		/// <summary>
		/// base.Validate is not called here, unlike the other requests.
		/// </summary>
		public override void Validate()
		{
			// Either a non-empty message or at least one log is enough; an empty list with an
			// empty message throws.
			if (String.IsNullOrEmpty(Message) && Logs.Count == 0)
			{
				throw new ArgumentException("A message or at least one log entry is required for this operation");
			}

			// Runs even when Message is null or empty, since logs alone can pass the first check.
			FeedbackValidator.ValidateFeedbackMessage(Message);
		}
	}
}
