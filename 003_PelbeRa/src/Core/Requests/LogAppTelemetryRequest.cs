using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to profile the performance of various common tasks when a user is making a clock event.
	/// This is intended for internal use to profile performance of subsystems
	/// during the course of investigating a customer problem.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class LogAppTelemetryRequest : BaseRequest
	{
		/// <summary>
		/// Each telemetry event contains a combination of cycle time and client clock time.
		/// The cycle time is the internal clock for the local telemetry session (aka control) and each event has a start/finish cycle.
		/// The control should be playing, or started to enable cycle usage.
		/// </summary>
		[JsonProperty("events")]
		public JArray events { get; set; }

		/// <summary>
		/// events is never initialized, so Validate rejects it when it is unset.
		/// </summary>
		public override void Validate()
		{
			//Do nested validations
			base.Validate();

			// An unset or empty array is rejected; array entries are not inspected.
			if (events == null || events.Count == 0)
			{
				throw new ArgumentException("At least one app telemetry event is required for this operation");
			}
		}
	}
}
