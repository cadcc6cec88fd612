namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Levels of the native host logger, passed to it as int.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
    }
}
