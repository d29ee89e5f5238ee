using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// Represents an adorner which covers the adorned element with a red rectangle.
/// </summary>
sealed class RedHighlightAdorner : Adorner
{
    /// <summary>
    /// Initializes a new instance of the RedHighlightAdorner class.
    /// </summary>
    /// <param name="adorned">
    /// The element to be adorned.
    /// </param>
    public RedHighlightAdorner(UIElement adorned)
        : base(adorned)
    {
        // Lets mouse input pass through the overlay to the adorned element.
        this.IsHitTestVisible = false;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);

        // The rectangle covers the adorned element's render size from its top-left corner. The
        // 3-unit pen is centred on that edge, so half of it is drawn outside the element.
        Rect renderRect = new Rect(this.AdornedElement.RenderSize);
        Brush fillBrush = new SolidColorBrush(Colors.Red);
        fillBrush.Opacity = 0.5;
        Pen borderPen = new Pen(new SolidColorBrush(Colors.Red) { Opacity = 0.8 }, 3);

        drawingContext.DrawRectangle(fillBrush, borderPen, renderRect);
    }
}
