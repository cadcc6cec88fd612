namespace Crestron.Zalbera.Sender
{
    /// <summary>
    /// Holds the object that implements a sender's library (the senders' providers derive
    /// from it).
    /// </summary>
    public interface IProvider<T>
    {
        T Implementer { get; set; }
    }
}
