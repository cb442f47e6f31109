namespace SELDAREX_Constants
{
    public enum EPresenceType
    {
        User = 2
    }

    /// <summary>
    /// Compared as int with CContact.Type.
    /// </summary>
    public enum ETypeContact
    {
        GroupDuo,
        GroupCollab
    }
}
