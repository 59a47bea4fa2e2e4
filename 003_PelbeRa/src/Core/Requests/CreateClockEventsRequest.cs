using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using PelbeRa.Core.Models;
using PelbeRa.Toolkit.Extensions;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to create one or more clock events
	/// </summary>
	public class CreateClockEventsRequest : BaseRequest
	{
		/// <summary>
		/// Clock events to be sent
		/// </summary>
		[JsonProperty("clockEventsList")]
		public List<ClockEvent> ClockEvents { get; } = new List<ClockEvent>();

		/// <summary>
		/// Validate the request, ensuring required data is present
		/// </summary>
		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// An empty list is rejected before any per-event check runs.
			if (ClockEvents.Count == 0)
			{
				throw new ArgumentException("ClockEvents must contain at least one event");
			}

			// Each event is checked in order and the first invalid one throws, so later events are
			// not checked.
			foreach (ClockEvent clockEvent in ClockEvents)
			{
				ValidateClockEvent(clockEvent);
			}
		}

		/// <summary>
		/// Ensures a clock event does not start after it ends
		/// </summary>
		protected void ValidateClockEvent(ClockEvent clockEvent)
		{
			// Events with no clock-out are in progress and skip the order check; equal clock-in
			// and clock-out times are not rejected by this check.
			if (clockEvent.ClockOutTimestamp.HasValue
				&& DateTimeOffsetExtensions.IsAfter(clockEvent.ClockInTimestamp, clockEvent.ClockOutTimestamp.Value))
			{
				throw new ArgumentException("Clock event start time must not be after end time");
			}
		}
	}
}
