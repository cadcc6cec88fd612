/*
 * A non-generic collection of mappings, usable from XAML; it adds no members.
 */
using System.Collections.ObjectModel;

namespace zalbera.utilities.controls.Text
{
    public class IntellisenseTextBoxTextPathMappingCollection : Collection<IntellisenseTextBoxTextPathMapping>
    {
    }
}
