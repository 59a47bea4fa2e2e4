namespace NorriNo.Business
{
    public enum DeviceOS
    {
        iOS,
        Android
    }
}
