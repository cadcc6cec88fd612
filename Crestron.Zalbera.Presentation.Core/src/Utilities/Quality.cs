/*
 * Quality bounds: Default 85 lies within Min 0 to Max 100, with Step 1.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    public static class Quality
    {
        public const double Default = 85;

        public const double Max = 100;

        public const double Min = 0;

        public const double Step = 1;
    }
}
