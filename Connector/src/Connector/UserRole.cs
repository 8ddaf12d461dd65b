namespace Connector
{
    /// <summary>
    /// A role known under two names has one value: FreeUser is Free, CorporateUser is Corporate and
    /// BASIC is Client.
    /// </summary>
    public enum UserRole
    {
        GuestUser,
        Free,
        FreeUser = Free,
        Corporate,
        CorporateUser = Corporate,
        Administrator,
        Client,
        BASIC = Client
    }
}
