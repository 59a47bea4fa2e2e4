namespace NorriNo.Business
{
    /// <summary>
    /// Values are fixed: callers cast 0 and 1 to this type.
    /// </summary>
    public enum OnOff
    {
        Off = 0,
        On = 1
    }
}
