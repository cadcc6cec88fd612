/*
 * Lets three boolean flags place the caret or selection in a TextBox: SelectAll selects all the
 * text, ToStart moves the caret to index 0, and ToEnd moves it past the last character. Each flag
 * acts when it changes to true and again when the box loads. Text that is null, empty or only
 * whitespace leaves the box untouched.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
   public sealed class TextBoxSelectionBehavior : Behavior<TextBox>
   {


      public static readonly DependencyProperty SelectAllProperty =
        DependencyProperty.Register(
        "SelectAll",
        typeof(bool),
        typeof(TextBoxSelectionBehavior),
        new PropertyMetadata(false, SelectAllUpdated));
      /// <summary>
      /// Runs on every change, including a change to false, which SetSelectAll then ignores; a flag
      /// already true must go false and back to true to act again.
      /// </summary>
      private static void SelectAllUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((TextBoxSelectionBehavior) d).SetSelectAll();
      }
      public bool SelectAll
      {
         get { return (bool) GetValue(SelectAllProperty); }
         set { SetValue(SelectAllProperty, value); }
      }
      private void SetSelectAll()
      {
         // When nothing is attached yet, the flag is applied later by the Loaded handler.
         if (!SelectAll || AssociatedObject == null) return;
         string text = AssociatedObject.Text;
         if (string.IsNullOrWhiteSpace(text)) return;
         AssociatedObject.SelectAll();
      }


      public static readonly DependencyProperty ToStartProperty =
        DependencyProperty.Register(
        "ToStart", 
        typeof(bool), 
        typeof(TextBoxSelectionBehavior), 
        new PropertyMetadata(false, ToStartUpdated));
      private static void ToStartUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((TextBoxSelectionBehavior) d).SetToStart();
      }
      public bool ToStart
      {
         get { return (bool) GetValue(ToStartProperty); }
         set { SetValue(ToStartProperty, value); }
      }
      private void SetToStart()
      {
         if (!ToStart || AssociatedObject == null) return;
         string text = AssociatedObject.Text;
         if (string.IsNullOrWhiteSpace(text)) return;
         // Caret index 0 is the position before the first character.
         AssociatedObject.CaretIndex = 0;
      }


      public static readonly DependencyProperty ToEndProperty =
        DependencyProperty.Register(
        "ToEnd",
        typeof(bool),
        typeof(TextBoxSelectionBehavior),
        new PropertyMetadata(false, ToEndUpdated));
      private static void ToEndUpdated(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ((TextBoxSelectionBehavior) d).SetToEnd();
      }
      public bool ToEnd
      {
         get { return (bool) GetValue(ToEndProperty); }
         set { SetValue(ToEndProperty, value); }
      }
      private void SetToEnd()
      {
         if (!ToEnd || AssociatedObject == null) return;
         string text = AssociatedObject.Text;
         if (string.IsNullOrWhiteSpace(text)) return;
         // text.Length is the position after the last character, for example 5 for "hello".
         AssociatedObject.CaretIndex = text.Length;
      }


      protected override void OnAttached()
      {
         /* Sets the textbox selection when the textbox gets loaded */
         AssociatedObject.Loaded += OnLoaded;
         base.OnAttached();
      }

      /// <summary>
      /// Applies all three flags in the order SelectAll, ToStart, ToEnd, each skipping itself when
      /// false or when the text is blank.
      /// </summary>
      private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
      {
         SetSelectAll();
         SetToStart();
         SetToEnd();
      }

      protected override void OnDetaching()
      {
         // Unhooks Loaded so a detached behavior no longer changes the selection when the box
         // loads again.
         AssociatedObject.Loaded -= OnLoaded;
         base.OnDetaching();
      }



   }
}
