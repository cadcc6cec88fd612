/*
 * A multi-value converter that merges all bound values into one CompositeCollection. It is used as
 * a markup extension that returns one shared instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace zalbera.utilities.Collections
{
    /// <summary>
    /// Converts an array of objects to a CompositeCollection.
    /// Each value that is encountered is added to the CompositeCollection. If the value
    /// is a collection, each member of the collection is added.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(CompositeCollection))]
    public class CompositeCollectionConverter : SingletonMarkupExtension<CompositeCollectionConverter>, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            var result = new CompositeCollection();

            foreach (var v in values)
            {
                // Null and UnsetValue, which means a binding has not produced a value, are
                // skipped, so they add neither an item nor an empty container.
                if (v != null && v != DependencyProperty.UnsetValue)
                {
                    // CollectionViewSource is tested before IEnumerable so that its View, not the
                    // source object, is wrapped; collections are added as CollectionContainer
                    // entries instead of item by item, and a string, being IEnumerable, also takes
                    // the IEnumerable branch.
                    if (v is CollectionViewSource)
                    {
                        var collectionContainer = new CollectionContainer()
                        {
                            Collection = (v as CollectionViewSource).View as IEnumerable
                        };
                        result.Add(collectionContainer);
                    }
                    else if (v is IEnumerable)
                    {
                        var collectionContainer = new CollectionContainer()
                        {
                            Collection = v as IEnumerable
                        };
                        result.Add(collectionContainer);
                    }
                    else
                    {
                        result.Add(v);
                    }
                }

            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Returns a single UnsetValue, so nothing is pushed back to the bound sources.
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
