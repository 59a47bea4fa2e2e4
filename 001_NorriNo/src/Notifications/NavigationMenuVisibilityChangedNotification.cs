/*
 * EventArgs subclass carrying one flag, IsPresented, for navigation menu visibility.
 */
using System;

namespace NorriNo.Notifications
{
    public sealed class NavigationMenuVisibilityChangedNotification : EventArgs
    {
        public bool IsPresented { get; set; }
    }
}
