/*
 * Holds a Type paired with a PropertyPath in settable auto-properties, with no logic of its own.
 */
using System;
using System.Windows;

namespace zalbera.utilities.controls.Text
{
    public class IntellisenseTextBoxTextPathMapping
    {

        #region Public Properties

        public Type DataType
        {
            get;
            set;
        }

        public PropertyPath Path
        {
            get;
            set;
        }

        #endregion Public Properties

    }
}
