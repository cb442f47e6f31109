namespace SELDAREX_Constants
{
    public enum EPresenceType
    {
        User = 2
    }

    /// <summary>
    /// Compared as int with CContact.Type, which is 0 for a plain contact.
    /// </summary>
    public enum ETypeContact
    {
        GroupDuo = 1,
        GroupCollab = 2
    }
}
