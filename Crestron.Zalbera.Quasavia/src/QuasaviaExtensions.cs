/*
 * Helpers that read QuadView bit flags, sort integer MirrorOp result codes into success, failure
 * or moderator mode, and turn a sender's error code and message into one readable string.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using MirrorOp.Managed;

namespace Crestron.Zalbera.Quasavia
{
    static internal class QuasaviaExtensions
    {
        internal static bool IsEmpty(this QuadView view)
        {
            return view == QuadView.None;
        }

        internal static bool IsFullscreen(this QuadView view)
        {
            // This tests a single bit, so a view that combines several flags answers true for each
            // flag it holds.
            return (view & QuadView.Fullscreen) != 0;
        }

        internal static bool IsUpperLeft(this QuadView view)
        {
            return (view & QuadView.UpperLeft) != 0;
        }

        internal static bool IsUpperRight(this QuadView view)
        {
            return (view & QuadView.UpperRight) != 0;
        }

        internal static bool IsLowerLeft(this QuadView view)
        {
            return (view & QuadView.LowerLeft) != 0;
        }

        internal static bool IsLowerRight(this QuadView view)
        {
            return (view & QuadView.LowerRight) != 0;
        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static bool IsSuccessful(this int result)
        {
            // Zero and every positive value count as success, and only negative results count as
            // failures.
            return result >= 0;
        }

        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        internal static bool Failed(this int result)
        {
            return !IsSuccessful(result);
        }

        internal static bool IsModeratorMode(this int result)
        {
            return result == (int)ErrorCodes.InModeratorMode;
        }

        internal static string Error(this ManagedMirrorOpSender sender)
        {
            if (sender == null)
            {
                // A null sender gives fixed text, so its error properties are never read.
                return "Service is invalid";
            }
            var code = sender.ErrorCode;
            var message = sender.ErrorMessage;
            // The code appears twice, first as eight-digit hex and then as decimal, so code 255
            // with message m gives 0x000000ff (255) [m].
            return string.Format("0x{0:x8} ({0}) [{1}]", code, message);
        }
    }
}
