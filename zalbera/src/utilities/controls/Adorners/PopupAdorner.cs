/*
 * Displays any content as a floating layer over an element by hosting it in a ContentPresenter
 * inside an adorner. The adorner sizes itself to that content. Show and Hide add it to or remove
 * it from the element's adorner layer, and visibility serves as the open state.
 */
namespace zalbera.utilities.controls.Adorners
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    public class PopupAdorner : Adorner
    {
        private readonly VisualCollection _visuals;
        private readonly ContentPresenter _presenter;

        public PopupAdorner(UIElement adornedElement, UIElement content, Vector offset)
            : base(adornedElement)
        {
            // Parenting the collection to this adorner lets the visual-child overrides below
            // expose the presenter for rendering.
            this._visuals = new VisualCollection(this);
            this._presenter = new ContentPresenter();
            this._visuals.Add(this._presenter);
            this._presenter.Content = content;
            // The margin shifts the content from the adorned element's top-left by the offset, so
            // (10, 20) means 10 right and 20 down.
            this.Margin = new Thickness(offset.X, offset.Y, 0, 0);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this._presenter.Measure(constraint);
            return this._presenter.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this._presenter.Arrange(new Rect(0.0, 0, finalSize.Width, finalSize.Height));
            return this._presenter.RenderSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this._visuals[index];
        }

        protected override int VisualChildrenCount => this._visuals.Count;

        public void Show()
        {
            if (this.IsOpen == false)
            {
                // When no adorner layer exists above the element, the null-conditional call does
                // nothing and the popup stays hidden.
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
                layer?.Add(this);
            }
        }

        public void Hide()
        {
            if (this.IsOpen)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this.AdornedElement);
                layer?.Remove(this);
            }
        }

        public bool IsOpen => this.IsVisible;
    }
}
