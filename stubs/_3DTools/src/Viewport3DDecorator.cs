// Stand-in for 3DTools' Viewport3DDecorator (not served): a decorator around a Viewport3D that
// draws extra elements below (PreViewportChildren) and above (PostViewportChildren) the viewport,
// all laid out over the same area. Only the members the program uses are here.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace _3DTools
{
    [ContentProperty("Content")]
    public abstract class Viewport3DDecorator : FrameworkElement, IAddChild
    {
        private readonly UIElementCollection preViewportChildren;
        private readonly UIElementCollection postViewportChildren;
        private UIElement content;

        protected Viewport3DDecorator()
        {
            preViewportChildren = new UIElementCollection(this, this);
            postViewportChildren = new UIElementCollection(this, this);
        }

        protected UIElementCollection PreViewportChildren => preViewportChildren;

        protected UIElementCollection PostViewportChildren => postViewportChildren;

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
            preViewportChildren.Count + (content != null ? 1 : 0) + postViewportChildren.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < preViewportChildren.Count)
                return preViewportChildren[index];
            index -= preViewportChildren.Count;
            if (content != null)
            {
                if (index == 0)
                    return content;
                index--;
            }
            return postViewportChildren[index];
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

        void IAddChild.AddChild(object value)
        {
            Content = (UIElement)value;
        }

        void IAddChild.AddText(string text)
        {
        }
    }
}
