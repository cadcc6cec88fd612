namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Class installer function codes; only the property change is used.
    /// </summary>
    internal enum DiFunction
    {
        PropertyChange = 0x12,
    }
}
