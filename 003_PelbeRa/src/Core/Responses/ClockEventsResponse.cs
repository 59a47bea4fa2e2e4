/*
 * Wraps a list of clock events from the caller; the list is stored as given, not copied.
 */
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public sealed class ClockEventsResponse : BaseResponse
    {
        public List<ClockEvent> ClockEvents { get; set; }

        public ClockEventsResponse(List<ClockEvent> events)
        {
            ClockEvents = events;
        }
    }
}
