/*
 * Wraps the user notifications passed to the constructor; the list is stored as given, and only
 * this class or its subclasses can replace it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using PelbeRa.Core.Models;

namespace PelbeRa.Core.Responses
{
    public class NotificationQueryResponse : BaseResponse
    {

        public List<UserNotification> UserNotification { get; protected set; }

        public NotificationQueryResponse(List<UserNotification> notifications)
            : base()
        {
            UserNotification = notifications;
        }
    }
}
