/*
 * Exposes a settable, overridable MirrorOp sender through the generic IProvider interface.
 */
using MirrorOp.Managed;
using Crestron.Zalbera.Sender;

namespace Crestron.Zalbera.Quasavia
{
    public class QuasaviaProvider : IProvider<ManagedMirrorOpSender>
    {
        public virtual ManagedMirrorOpSender Implementer { get; set; }
    }
}
