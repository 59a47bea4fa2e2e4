namespace NorriNo.Business
{
    /// <summary>
    /// Values are fixed: stored and sent JSON holds them as the numbers 0 and 1.
    /// </summary>
    public enum OnOff
    {
        Off = 0,
        On = 1
    }
}
