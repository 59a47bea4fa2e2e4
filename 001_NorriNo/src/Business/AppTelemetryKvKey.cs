namespace NorriNo.Business
{
    /// <summary>
    /// Keys of the app_telemetry_kv rows; the member name is the stored key.
    /// </summary>
    public enum AppTelemetryKvKey
    {
        HighPrecisionMode,
        LocationAuthorization
    }
}
