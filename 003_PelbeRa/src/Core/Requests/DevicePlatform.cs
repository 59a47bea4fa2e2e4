/*
 * Lists four device platforms, numbered 0 to 3 in declared order.
 */
namespace PelbeRa.Core.Requests
{
    public enum DevicePlatform
    {
        iOS,
        Android,
        BlackBerry,
        Windows
    }
}
