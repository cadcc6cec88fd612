/*
 * Setter completion callback receiving the source plus the old and new property values.
 */
namespace zalbera.services.definitions
{
    public delegate void TaskPropertyUpdated<in TSource, in T>(TSource source, T old, T @new);
}
