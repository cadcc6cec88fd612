using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace Wpf.Toolkit.Behaviors
{
   /// <summary>
   /// Pushes a bound FlowDocument into the RichTextBox's Document, which is not itself used as a
   /// binding target here.
   /// </summary>
   public sealed class FlowDocumentBindingBehavior : Behavior<RichTextBox>
   {
      /// <summary>
      /// Source of Document data
      /// </summary>
      public static readonly DependencyProperty FlowDocumentProperty = DependencyProperty
        .Register(
        "FlowDocument",
        typeof(FlowDocument),
        typeof(FlowDocumentBindingBehavior),
        new FrameworkPropertyMetadata(null, OnFlowDocumentChanged));
      /// <summary>
      /// Retrieves the FlowDocument
      /// </summary>
      /// <param name="e">DependencyObject containing document</param>
      /// <returns>FlowDocument</returns>
      public static FlowDocument GetFlowDocument(DependencyObject e)
      {
         return (FlowDocument) e.GetValue(FlowDocumentProperty);
      }
      /// <summary>
      /// Saves the FlowDocument
      /// </summary>
      /// <param name="e">DependencyObject containing the FlowDocument</param>
      /// <param name="v">FlowDocument</param>
      public static void SetFlowDocument(DependencyObject e, FlowDocument v)
      {
         e.SetValue(FlowDocumentProperty, v);
      }
      /// <summary>
      /// Document to bind
      /// </summary>
      public FlowDocument FlowDocument
      {
         get { return GetFlowDocument(this); }
         set { SetFlowDocument(this, value); }
      }
      /// <summary>
      /// Handles the document changed event
      /// </summary>
      /// <param name="o">DependencyObject containing the document</param>
      /// <param name="e">Event arguments</param>
      private static void OnFlowDocumentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
      {
         var fdbb = o as FlowDocumentBindingBehavior;
         if (fdbb == null) return;
         var value = e.NewValue;
         // Setting the property to null leaves the box showing the previous document.
         if (value == null) return;
         // A non-FlowDocument value would cast to null and be assigned; the registered property
         // type prevents that for values set through the property system.
         var document = value as FlowDocument;
         fdbb.OnFlowDocumentChanged(document);
      }
      /// <summary>
      /// Handles the document changed event
      /// </summary>
      /// <param name="document">Document changed</param>
      private void OnFlowDocumentChanged(FlowDocument document)
      {
         // Fires only on a value change; a document set before attaching is not applied, since
         // AssociatedObject is null at that point.
         if (AssociatedObject == null) return;
         AssociatedObject.Document = document;
      }
   }
}
