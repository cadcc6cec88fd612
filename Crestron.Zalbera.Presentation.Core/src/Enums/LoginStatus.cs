/*
 * Login lifecycle states; None and LoggedOff alias LoggedOut, and each other alias maps to exactly
 * one state.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum LoginStatus
    {
        LoggedOut,
        LoggingIn,
        LoggedIn,
        LoggingOut,

        None = LoggedOut,
        LoggedOff = LoggedOut,
        Logging = LoggingIn,
        Logged = LoggedIn,
        Logoff = LoggingOut,
    }
}
