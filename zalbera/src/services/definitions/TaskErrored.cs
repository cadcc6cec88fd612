/*
 * Failure callbacks get the source, an ErrorCode and a message; the generic form adds typed data.
 */
namespace zalbera.services.definitions
{
    public delegate void TaskErrored<in TSource>(TSource source, ErrorCode code, string message);
    public delegate void TaskErrored<in TSource, in T>(TSource source, ErrorCode code, string message, T data);
}
