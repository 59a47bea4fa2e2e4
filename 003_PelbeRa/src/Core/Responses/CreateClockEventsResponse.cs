/*
 * Wraps created clock events; the list is stored as given, and only this class or its subclasses
 * can replace it.
 */
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
	public class CreateClockEventsResponse : BaseResponse
	{

		public List<ClockEvent> ClockEvents { get; protected set; }

		public CreateClockEventsResponse(List<ClockEvent> list) : base()
		{
			ClockEvents = list;
		}
	}
}
