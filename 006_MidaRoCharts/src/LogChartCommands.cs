/*
 * Defines a fixed set of WPF routed UI commands for stepping, jumping, zooming, snapshots and axis
 * visibility on a log chart. They are created once in the static constructor and exposed as
 * get-only static properties, so handlers and bindings elsewhere share the same instances by
 * reference.
 */
using System.Windows.Input;

namespace MidaRo.Charts
{
    public static class LogChartCommands
    {
        /// <summary>
        /// Runs once before first use of any property, so every property below is non-null once
        /// read; each command gets its display text, its name and this class as owner.
        /// </summary>
        static LogChartCommands()
        {
            // Plain arrows step and Ctrl plus arrows jump, so the same keys give two granularities
            // of movement.
            StepBackwards = new RoutedUICommand("Step backwards", "StepBackwards", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Left) });
            StepForward = new RoutedUICommand("Step forward", "StepForward", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Right) });
            JumpBackwards = new RoutedUICommand("Jump backwards", "JumpBackwards", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Left, ModifierKeys.Control) });
            JumpForward = new RoutedUICommand("Jump forward", "JumpForward", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Right, ModifierKeys.Control) });
            GoToBeginning = new RoutedUICommand("Go to Beginning", "GoToBeginning", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Home) });
            GoToEnd = new RoutedUICommand("Go to End", "GoToEnd", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.End) });
            // Key.Add and Key.Subtract are the numeric keypad plus and minus keys.
            ZoomIn = new RoutedUICommand("Zoom In", "ZoomIn", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Add) });
            ZoomOut = new RoutedUICommand("Zoom Out", "ZoomOut", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Subtract) });
            ZoomAll = new RoutedUICommand("Zoom All", "ZoomAll", typeof(LogChartCommands), new InputGestureCollection() { new KeyGesture(Key.Escape) });
            // These two commands get no input gesture, so they can only be invoked from UI
            // elements or code.
            SaveSnapshot = new RoutedUICommand("Save snapshot", "SaveSnapshot", typeof(LogChartCommands));
            ToggleVerticalAxisVisibility = new RoutedUICommand("Toggle vertical axis visibility", "ToggleVerticalAxisVisibility", typeof(LogChartCommands));
        }

        /// <summary>
        /// Get-only auto-properties can be assigned only in the static constructor, so the set of
        /// commands cannot change at runtime.
        /// </summary>
        public static RoutedUICommand StepBackwards { get; }
        public static RoutedUICommand StepForward { get; }
        public static RoutedUICommand JumpBackwards { get; }
        public static RoutedUICommand JumpForward { get; }
        public static RoutedUICommand GoToBeginning { get; }
        public static RoutedUICommand GoToEnd { get; }
        public static RoutedUICommand ZoomIn { get; }
        public static RoutedUICommand ZoomOut { get; }
        public static RoutedUICommand ZoomAll { get; }
        public static RoutedUICommand SaveSnapshot { get; }
        public static RoutedUICommand ToggleVerticalAxisVisibility { get; }
    }
}
