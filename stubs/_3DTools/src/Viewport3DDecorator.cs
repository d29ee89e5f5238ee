// Stand-in for 3DTools' Viewport3DDecorator (not served): a decorator around a Viewport3D that
// draws extra elements below the viewport (PreViewportChildren), all laid out over the same area.
// Only the members the program uses are here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace _3DTools
{
    [ContentProperty("Content")]
    public abstract class Viewport3DDecorator : FrameworkElement
    {
        private readonly UIElementCollection preViewportChildren;
        private UIElement content;

        protected Viewport3DDecorator()
        {
            preViewportChildren = new UIElementCollection(this, this);
        }

        protected UIElementCollection PreViewportChildren => preViewportChildren;

        /// <summary>The decorated element: a Viewport3D or another decorator around one.</summary>
        public UIElement Content
        {
            get { return content; }
            set
            {
                if (content == value)
                    return;
                if (content != null)
                {
                    RemoveVisualChild(content);
                    RemoveLogicalChild(content);
                }
                content = value;
                if (content != null)
                {
                    AddLogicalChild(content);
                    AddVisualChild(content);
                }
                InvalidateMeasure();
            }
        }

        /// <summary>The Viewport3D inside, through any nested decorators.</summary>
        public Viewport3D Viewport3D
        {
            get
            {
                UIElement element = content;
                while (element is Viewport3DDecorator decorator)
                    element = decorator.Content;
                return element as Viewport3D;
            }
        }

        protected override int VisualChildrenCount =>
            preViewportChildren.Count + (content != null ? 1 : 0);

        protected override Visual GetVisualChild(int index)
        {
            if (index < preViewportChildren.Count)
                return preViewportChildren[index];
            return content;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = new Size();
            for (int i = 0; i < VisualChildrenCount; i++)
            {
                var child = (UIElement)GetVisualChild(i);
                child.Measure(availableSize);
                size.Width = System.Math.Max(size.Width, child.DesiredSize.Width);
                size.Height = System.Math.Max(size.Height, child.DesiredSize.Height);
            }
            return size;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            for (int i = 0; i < VisualChildrenCount; i++)
                ((UIElement)GetVisualChild(i)).Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
