namespace zalbera.services.definitions
{
    /// <summary>
    /// LoggedOut is 0, so an unset value reads as logged out.
    /// </summary>
    public enum LoginStatus
    {
        LoggedOut,
        LoggingIn,
        LoggedIn,
        LoggingOut,
    }
}
