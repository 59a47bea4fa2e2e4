/*
 * Same shape as the create response, reused for edited clock events.
 */
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
	public class EditClockEventsResponse : CreateClockEventsResponse
	{

		public EditClockEventsResponse(List<ClockEvent> list) : base(list)
		{
		}
	}
}
