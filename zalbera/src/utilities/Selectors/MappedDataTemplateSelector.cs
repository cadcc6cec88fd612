using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace zalbera.utilities.Selectors
{
    /// <summary>
    /// Provides the ability to map view models (ie. objects passed to the data
    /// grid as items) to views.
    /// </summary>
    [ContentProperty("Mappings")]
    public class MappedDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the default view. This view will be returned if the
        /// view provided to the Select method is not found in the mapping.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// Gets or sets the template that is used when a <c>null</c> value is encountered.
        /// </summary>
        public DataTemplate NullValueTemplate { get; set; }

        /// <summary>
        /// Gets or sets a custom <see cref="DataTemplateSelector"/> that will be used
        /// prior to applying <see cref="Mappings"/>.
        /// </summary>
        public DataTemplateSelector PreMappingSelector { get; set; }

        /// <summary>
        /// Gets or sets a custom <see cref="DataTemplateSelector"/> that will be used
        /// after applying <see cref="Mappings"/>.
        /// </summary>
        public DataTemplateSelector PostMappingSelector { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="List{T}"/> of <see cref="DataTemplateMapping"/> instances
        /// that are used to map <see cref="DataTemplate"/> instances to specific types
        /// or values.
        /// </summary>
        public List<DataTemplateMapping> Mappings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MappedDataTemplateSelector"/> class.
        /// </summary>
        public MappedDataTemplateSelector()
        {
            // Starts as an empty list, because XAML content elements are appended through the
            // Mappings content property.
            Mappings = new List<DataTemplateMapping>();
        }

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate" />
        /// based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate" /> or <see langword="null" />.
        /// The default value is <see langword="null" />.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Handle nulls
            if (item == null && NullValueTemplate != null)
            {
                // A null item without NullValueTemplate skips the mappings and ends at
                // PostMappingSelector or DefaultTemplate.
                return NullValueTemplate;
            }

            var template = default(DataTemplate);

            // Apply pre-mapping selector, if any
            if (PreMappingSelector != null)
            {
                // A non-null result here bypasses the mappings and PostMappingSelector.
                template = PreMappingSelector.SelectTemplate(item, container);
            }

            if (template == null)
            {
                // Is there a mapping for this type?
                var mapping = default(DataTemplateMapping);
                // Lookup order: value first, then exact type, then base classes nearest first,
                // then any assignable type. Value matching uses Equals, so an equal value boxed or
                // created apart from the mapping's still matches.
                if (Mappings != null && item != null)
                {
                    // Match against value
                    mapping = Mappings.FirstOrDefault(m => Equals(item, m.Value));

                    // Exact match very derived type
                    if (mapping == null)
                    {
                        // Checking the exact type first lets the most derived mapping win
                        // regardless of its position in the list.
                        mapping = Mappings.FirstOrDefault(m => item.GetType() == m.DataType);
                    }

                    // Try again on base types
                    if (mapping == null)
                    {
                        // Only base classes are walked here. Interfaces are matched by the last
                        // step.
                        var baseType = item.GetType().BaseType;
                        while (baseType != null && mapping == null)
                        {
                            mapping = Mappings.FirstOrDefault(m => baseType == m.DataType);
                            baseType = baseType.BaseType;
                        }
                    }

                    // Try on all types
                    if (mapping == null)
                    {
                        // Catches interfaces and any remaining assignable types. The first such
                        // mapping in list order wins.
                        mapping = Mappings.FirstOrDefault(m => m.DataType != null && m.DataType.IsInstanceOfType(item));
                    }
                }

                if (mapping != null)
                {
                    // A matched mapping ends the search. PostMappingSelector and DefaultTemplate
                    // are not consulted.
                    return mapping.DataTemplate;
                }

                // Apply post-mapping selector, if any
                if (PostMappingSelector != null)
                {
                    // Reached only when no pre-selector result and no mapping was found.
                    template = PostMappingSelector.SelectTemplate(item, container);
                }
            }

            // Lastly, use default view if available
            return template ?? DefaultTemplate;
        }
    }
}
