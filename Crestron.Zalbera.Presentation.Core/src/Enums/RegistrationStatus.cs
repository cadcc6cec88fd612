/*
 * Registration lifecycle; Unknown is the zero default, and the InProgress names alias Registering
 * and Deregistering.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum RegistrationStatus
    {
        Unknown,
        Unregistered,
        Registering,
        Registered,
        Deregistering,

        RegistrationInProgress = Registering,
        DeregistrationInProgress = Deregistering,
    }
}
