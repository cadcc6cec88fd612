/*
 * Extension helpers that test which quadrant bits a QuadView value carries, classify integer
 * result codes as success (zero or above) or failure, and format a sender's current error code and
 * message as text.
 */
using System;
using MirrorOp.Managed;

namespace zalbera.services.awind
{
    internal static class AwindExtensions
    {
        internal static bool IsEmpty(this QuadView view)
        {
            return view == QuadView.Empty;
        }

        internal static bool IsFullscreen(this QuadView view)
        {
            // True whenever the Fullscreen bit is set, even alongside other bits; the four
            // quadrant tests below work the same way, one bit each.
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

        internal static bool IsSuccessful(this int result)
        {
            // Zero counts as success, so Failed is true only for negative results.
            return result >= 0;
        }

        internal static bool Failed(this int result)
        {
            return !IsSuccessful(result);
        }

        internal static bool IsModeratorMode(this int result)
        {
            // Only this exact code counts; because it is negative, the same result also reports
            // Failed.
            return (result == -6528316);
        }

        internal static string Error(this ManagedMirrorOpSender sender)
        {
            // A null sender yields fixed text rather than throwing.
            if (sender == null) {
                return "Service is invalid";
            }

            var code = sender.ErrorCode;
            var message = sender.ErrorMessage;
            // The code is printed as eight lowercase hex digits and then in decimal, e.g. -1 gives
            // "0xffffffff (-1) [message]".
            return String.Format("0x{0:x8} ({0}) [{1}]", code, message);
        }
    }
}
