namespace NorriNo.Business
{
    public enum AppTelemetryEventType
    {
        AppTerminated,
        HighPrecisionModeChanged,
        LocationAuthorizationChanged
    }
}
