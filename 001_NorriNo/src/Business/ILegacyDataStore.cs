using NorriNo.Models;

namespace NorriNo.Business
{
    /// <summary>
    /// Access to account data left by an older install; null from CheckForLegacyData means none.
    /// </summary>
    public interface ILegacyDataStore
    {
        LegacyData CheckForLegacyData();

        void ClearLegacyData();
    }
}
