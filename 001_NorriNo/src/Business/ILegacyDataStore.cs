using NorriNo.Models;

namespace NorriNo.Business
{
    /// <summary>
    /// Access to account data left by an older install; CheckForLegacyData never answers null (isValid
    /// false means none), as AccountManager.Load reads it unchecked.
    /// </summary>
    public interface ILegacyDataStore
    {
        LegacyData CheckForLegacyData();

        void ClearLegacyData();
    }
}
