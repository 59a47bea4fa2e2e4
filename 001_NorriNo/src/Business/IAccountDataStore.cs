namespace NorriNo.Business
{
    /// <summary>
    /// Secure storage of the signed-in accounts, kept as one JSON string.
    /// </summary>
    public interface IAccountDataStore
    {
        string LoadAccountAsJSON();

        void SaveAccountAsJSON(string jsonString);
    }
}
