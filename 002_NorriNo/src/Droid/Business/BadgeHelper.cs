namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Registered with DependencyService for all Android versions; shared code asks nothing of it.
    /// </summary>
    public class BadgeHelper
    {
    }
}
