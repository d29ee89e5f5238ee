/*
 * Defines eight routed UI commands for the tune editor data grid: increase, decrease, multiply,
 * write, reset, and horizontal, vertical and 2D interpolation. Each command has its own keyboard
 * shortcuts. The static constructor creates all of them before any property is first read, so
 * every property returns one shared instance. The commands hold no logic of their own; an element
 * in the visual tree must bind and handle them.
 */
using System.Windows.Input;

namespace MidaRo.FrontEnd.TuneEditor.Controls
{
	public static class TuneEditorDataGridCommands
	{
		/// <summary>
		/// Runs once, before the first access to any property, so none of the properties is ever
		/// null when read.
		/// </summary>
		static TuneEditorDataGridCommands()
		{
			// The owner type and name identify the command. Key.Add and Key.Subtract are the
			// numeric keypad plus and minus keys.
			IncreaseValue = new RoutedUICommand("Increase", "IncreaseValue", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.Add) });
			DecreaseValue = new RoutedUICommand("Decrease", "DecreaseValue", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.Subtract) });
			// This command has two shortcuts: Alt+M or the keypad multiply key.
			MultiplyValue = new RoutedUICommand("Multiply", "MultiplyValue", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.M, ModifierKeys.Alt), new KeyGesture(Key.Multiply) });
			WriteValue = new RoutedUICommand("Write", "WriteValue", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.E, ModifierKeys.Alt) });
			ResetValue = new RoutedUICommand("Reset", "ResetValue", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.R, ModifierKeys.Alt) });
			InterpolateHorizontally = new RoutedUICommand("Interpolate Horizontally", "InterpolateHorizontally", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.H, ModifierKeys.Alt) });
			InterpolateVertically = new RoutedUICommand("Interpolate Vertically", "InterpolateVertically", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.V, ModifierKeys.Alt) });
			Interpolate2D = new RoutedUICommand("Interpolate 2D", "Interpolate2D", typeof(TuneEditorDataGridCommands),
				new InputGestureCollection { new KeyGesture(Key.I, ModifierKeys.Alt) });
		}

		/// <summary>
		/// The private setters mean only the static constructor assigns these commands.
		/// </summary>
		public static RoutedUICommand IncreaseValue { get; private set; }
		public static RoutedUICommand DecreaseValue { get; private set; }
		public static RoutedUICommand MultiplyValue { get; private set; }
		public static RoutedUICommand WriteValue { get; private set; }
		public static RoutedUICommand ResetValue { get; private set; }
		public static RoutedUICommand InterpolateHorizontally { get; private set; }
		public static RoutedUICommand InterpolateVertically { get; private set; }
		public static RoutedUICommand Interpolate2D { get; private set; }
	}
}
