/*
 * Code-behind whose constructor loads the console view's XAML-defined content.
 */
using System;
using System.Windows.Controls;

namespace Caliburn.Micro.Toolkit.Controls.Console
{
  public partial class ConsoleView : UserControl
  {
    public ConsoleView()
    {
      InitializeComponent();
    }
  }
}
