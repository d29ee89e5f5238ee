/*
 * Thumb that resizes the height of a target control while it is dragged. Position says which edge
 * the thumb sits on. Below the target, dragging down grows it; above the target, dragging down
 * shrinks it. Each drag step starts from the target's rendered height and is skipped if the result
 * would leave the target's MinHeight to MaxHeight range.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using MidaRo.FrontEnd.Common;

namespace Views
{
    /// <summary>
    /// Thumb that changes the height of its target control while dragged.
    /// </summary>
    public sealed class ControlResizer : Thumb
    {
        public static readonly DependencyProperty TargetControlProperty;

        public static readonly DependencyProperty PositionProperty;

        static ControlResizer()
        {
            TargetControlProperty = DependencyProperty.Register(
                "TargetControl",
                typeof(System.Windows.Controls.Control),
                typeof(ControlResizer),
                new UIPropertyMetadata(null));

            PositionProperty = DependencyProperty.Register(
                "Position",
                typeof(ControlResizerPosition),
                typeof(ControlResizer),
                new UIPropertyMetadata(ControlResizerPosition.Below));

            // Points the default style key at this type so that a theme style keyed to
            // ControlResizer is applied.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ControlResizer),
                new FrameworkPropertyMetadata(typeof(ControlResizer)));
        }

        public ControlResizer()
        {
            this.DragDelta += this.OnDragDelta;
        }

        public System.Windows.Controls.Control TargetControl
        {
            get
            {
                return (System.Windows.Controls.Control)this.GetValue(TargetControlProperty);
            }

            set
            {
                this.SetValue(TargetControlProperty, value);
            }
        }

        public ControlResizerPosition Position
        {
            get
            {
                return (ControlResizerPosition)this.GetValue(PositionProperty);
            }

            set
            {
                this.SetValue(PositionProperty, value);
            }
        }

        private void OnDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (this.TargetControl != null)
            {
                // ActualHeight is used because Height may be NaN for an auto-sized control. For
                // example, ActualHeight 200 and VerticalChange +15 give 215 when Below and 185
                // when Above.
                var newHeight = this.TargetControl.ActualHeight;
                switch (this.Position)
                {
                    case ControlResizerPosition.Below:
                        newHeight += e.VerticalChange;
                        break;
                    case ControlResizerPosition.Above:
                        newHeight -= e.VerticalChange;
                        break;
                }

                // A NaN limit is read as no limit: 0 for the minimum and infinity for the maximum.
                var minimumHeight = 
                    double.IsNaN(this.TargetControl.MinHeight) ?
                    0 :
                    this.TargetControl.MinHeight;
                var maximumHeight = 
                    double.IsNaN(this.TargetControl.MaxHeight) ?
                    double.PositiveInfinity :
                    this.TargetControl.MaxHeight;

                // An out-of-range result is dropped, not clamped. From 210 with MaxHeight 220, a
                // +15 step is ignored and the height stays 210. Writing Height fixes the target's
                // size from then on.
                if (newHeight >= minimumHeight && newHeight <= maximumHeight)
                {
                    this.TargetControl.Height = newHeight;
                }
            }
        }
    }
}
