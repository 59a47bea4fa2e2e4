using PelbeRa.Core.Models;

namespace NorriNo.Notifications
{
    /// <summary>
    /// Notification Message sent to MessagingCenter to trigger the showing of a geofence violation popup.
    /// </summary>
    public class GeofenceViolationNotification
    {
		/// <summary>
		/// Property names are lowercase and must match what subscribers read.
		/// </summary>
		public string message { get; set; }


		public Models.Account account { get; set; }


		public Location location { get; set; }
    }
}
