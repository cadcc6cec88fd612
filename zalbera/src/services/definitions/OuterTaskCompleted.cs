namespace zalbera.services.definitions
{
    /// <summary>
    /// Common outer callback methods (only returns result)
    /// </summary>
    public delegate void OuterTaskCompleted<in T>(T result);
}
