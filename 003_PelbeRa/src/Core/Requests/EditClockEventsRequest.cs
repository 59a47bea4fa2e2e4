namespace PelbeRa.Core.Requests
{
	/// <summary>
	/// Request to edit one or more existing clock events
	/// </summary>
	public class EditClockEventsRequest : CreateClockEventsRequest
	{
	}
}
