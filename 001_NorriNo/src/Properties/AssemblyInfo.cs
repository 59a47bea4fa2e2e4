using Xamarin.Forms.Xaml;

// Every page's XAML is compiled and checked at build time.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
