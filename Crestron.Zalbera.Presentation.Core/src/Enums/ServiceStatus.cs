/*
 * Service load lifecycle states; Unloaded is zero and therefore the default.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum ServiceStatus
    {
        Unloaded,
        Loading,
        Loaded,
        Unloading,
    }
}
