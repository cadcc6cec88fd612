namespace Crestron.Zalbera.Peripheral.Public
{
    /// <summary>
    /// Codes of the receiver's peripheral transaction results (PeripheralTransactionResult.Code).
    /// </summary>
    public static class WCTransactionResult
    {
        public const int OK = 0;
    }
}
