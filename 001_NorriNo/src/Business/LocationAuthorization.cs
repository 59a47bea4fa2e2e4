namespace NorriNo.Business
{
    public enum LocationAuthorization
    {
        Always,
        WhenInUse,
        Never
    }
}
