// Stand-in for the Zeroconf library's logging hooks: the caller routes them into its own log.
namespace Zeroconf
{
    using System;

    public static class Logging
    {
        public static Action<string> Debug = _ => { };

        public static Action<string> Info = _ => { };

        public static Action<string> Error = _ => { };
    }
}
