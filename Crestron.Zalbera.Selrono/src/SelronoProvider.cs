/*
 * Exposes a settable, overridable facade instance as a provider of that interface.
 */
namespace Crestron.Zalbera.Selrono
{
    using Crestron.Zalbera.Sender;
    using m360.net;

    public class SelronoProvider : IProvider<IM360TxFacade>
    {
        /// <summary>
        /// M360 implementer
        /// </summary>
        public virtual IM360TxFacade Implementer { get; set; }
    }
}
