/*
 * Declares an empty public class with no members or behavior.
 */
namespace Crestron.Zalbera.Canvas
{
    public class ClientManager
    {
    }
}
