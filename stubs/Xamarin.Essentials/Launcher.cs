// Stand-in for Xamarin.Essentials.Launcher and Browser: no other app or browser runs on the stand-in
// device, so the URI that would be opened is printed on the console screen.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            // An invalid URI fails here as it does on the device.
            Console.WriteLine("[launcher] " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine("[browser] " + new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }
}
