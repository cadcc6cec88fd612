/*
 * Wraps a DependencyPropertyChangedEventArgs so it can travel as ordinary EventArgs, exposed
 * unchanged through a read-only property.
 */
using System;
using System.Windows;

namespace Wpf.Toolkit.Triggers
{
    public class BindingChangedEventArgs : EventArgs
    {
        public BindingChangedEventArgs(DependencyPropertyChangedEventArgs e)
        {
            EventArgs = e;
        }

        public DependencyPropertyChangedEventArgs EventArgs { get; private set; }
    }
}
