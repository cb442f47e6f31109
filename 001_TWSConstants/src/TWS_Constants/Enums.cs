namespace TWS_Constants
{
    public enum ETwsVariant
    {
        TWS,
        TWP
    }

    /// <summary>
    /// The database a model type is stored in, named by CTargetDatabase.
    /// </summary>
    public enum EDorsaLix
    {
        Admin
    }

    public enum ERoleType
    {
    }

    public enum EInstallType
    {
        None
    }

    /// <summary>
    /// The number of a role is its weight in CAdminRole.SetHierarchy.
    /// </summary>
    public enum ERole
    {
    }

    public enum EGuidType
    {
    }

    public enum ECodec
    {
    }

    public enum ECallbackNumberType
    {
    }
}
