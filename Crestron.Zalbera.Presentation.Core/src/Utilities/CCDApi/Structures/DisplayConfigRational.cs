/*
 * A fraction, e.g. refresh 60000/1000 gives 60.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    public struct DisplayConfigRational
    {
        public uint numerator;

        public uint denominator;
    }
}
