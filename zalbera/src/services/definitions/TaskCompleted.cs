/*
 * Success callbacks: one gives the source only, the other also a result.
 */
namespace zalbera.services.definitions
{
    public delegate void TaskCompleted<in TSource>(TSource source);
    public delegate void TaskCompleted<in TSource, in T>(TSource source, T result);
}
