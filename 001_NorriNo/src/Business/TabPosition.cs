namespace NorriNo.Business
{
    /// <summary>
    /// Values for WebExtension.location: zero and up is an index from the start of the menu, a
    /// negative value counts from its end.
    /// </summary>
    public static class TabPosition
    {
        public const int Right = -1;
    }
}
