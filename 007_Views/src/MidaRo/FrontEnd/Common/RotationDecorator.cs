/*
 * Turns mouse input over a wrapped 3D viewport into camera movement: left drag rotates, while
 * right drag and the wheel scale, all by changing one shared transform group that is then assigned
 * to the viewport's camera. A transparent border placed before the viewport gives the decorator a
 * hit-testable surface, so it receives mouse events over empty space. Mouse down records the
 * position and captures the mouse, moves act only while captured, and mouse up releases capture.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using _3DTools;


namespace MidaRo.FrontEnd.Common
{
    public sealed class RotationDecorator : Viewport3DDecorator
    {
        Point lastPos;
        Transform3DGroup transform = new Transform3DGroup();
        readonly ScaleTransform3D scale = new ScaleTransform3D();
        /// <summary>
        /// angleY turns about the (1,0,-1) axis and follows vertical drag; angleX turns about the Y
        /// axis and follows horizontal drag.
        /// </summary>
        readonly AxisAngleRotation3D angleY = new AxisAngleRotation3D(new Vector3D(1, 0, -1), 0);
        readonly AxisAngleRotation3D angleX = new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0);
        /// <summary>
        /// Degrees per pixel of drag: a 10 pixel drag turns 3 degrees.
        /// </summary>
        readonly double sensitivity = 0.3;
        #region Child
        Border border;
        #endregion

        public RotationDecorator()
        {
            // Children apply in order: scale first, then the tilted rotation, then the turn about
            // Y.
            transform = new Transform3DGroup();
            transform.Children.Add(scale);
            transform.Children.Add(new RotateTransform3D(angleY));
            transform.Children.Add(new RotateTransform3D(angleX));
            border = new Border();
            border.Background = Brushes.Transparent;
            base.PreViewportChildren.Add(border);
        }

        public Transform3D GetTransformGroup()
        {
            return this.transform;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.lastPos = e.GetPosition(this);
            // Capture is taken only if nothing else holds the mouse, and it lets a drag continue
            // after the pointer leaves the element.
            if (Mouse.Captured == null) Mouse.Capture(this, CaptureMode.Element);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // CaptureMode.None releases the capture taken on mouse down.
            if (this.IsMouseCaptured) Mouse.Capture(this, CaptureMode.None);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.IsMouseCaptured)
            {
                Point p = e.GetPosition(this);
                if (p != this.lastPos)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                        Rotate(p);
                    else if (e.RightButton == MouseButtonState.Pressed)
                        Zoom(p);
                    // Moving lastPos forward after each step makes every move apply only its own
                    // delta.
                    this.lastPos = p;
                    UpdateCameraView();
                }
            }
        }

        void UpdateCameraView()
        {
            Viewport3D v3d = this.Viewport3D;
            if (v3d != null && v3d.Camera != null)
            {
                // A frozen camera cannot be changed, so it is replaced by an editable clone first.
                if (v3d.Camera.IsFrozen)
                    v3d.Camera = v3d.Camera.Clone();
                if (v3d.Camera.Transform != this.transform)
                    v3d.Camera.Transform = this.transform;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // One wheel notch forward (Delta 120) gives exp(-0.24), about 0.79, shrinking the
            // scale; a notch back multiplies by about 1.27, undoing it exactly.
            double scale = Math.Exp(-e.Delta / 500.0);
            this.scale.ScaleX *= scale;
            this.scale.ScaleY *= scale;
            this.scale.ScaleZ *= scale;
            UpdateCameraView();
        }

        void Rotate(Point p)
        {
            Vector delta = p - this.lastPos;
            this.angleX.Angle -= delta.X * this.sensitivity;
            this.angleY.Angle -= delta.Y * this.sensitivity;
        }

        void Zoom(Point p)
        {
            // Dragging down 100 pixels multiplies the scale by e, about 2.72, and dragging up 100
            // pixels divides it by the same factor.
            double scale = Math.Exp((p.Y - this.lastPos.Y) / 100.0);
            this.scale.ScaleX *= scale;
            this.scale.ScaleY *= scale;
            this.scale.ScaleZ *= scale;
        }
    }
}
