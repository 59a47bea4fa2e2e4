namespace NorriNo.Database.Models
{
    /// <summary>
    /// Stored in the activity_notes state column, so the values must not change.
    /// </summary>
    public enum ActivityNoteState
    {
        Pending = 0,
        Sending = 1,
        Error = 2
    }
}
