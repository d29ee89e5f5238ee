/*
 * Ties a window's edit session to its DataContext: each new context must implement IEditableObject
 * and has BeginEdit called on it, and on closing the edit is committed if DialogResult is true or
 * rolled back otherwise.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views
{
	public class EditableWindow : Window
	{
		private IEditableObject editableObject;

		public EditableWindow()
		{
			base.DataContextChanged += OnDataContextChanged;
			base.Closing += OnClosing;
		}

		public EditableWindow(IEditableObject dataContext)
			: this()
		{
			if (dataContext != null)
			{
				base.DataContext = dataContext;
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Null also fails this check, so clearing the DataContext throws.
			if ((editableObject = (e.NewValue as IEditableObject)) == null)
			{
				throw new InvalidOperationException("DataContext must implement IEditableObject.");
			}
			editableObject.BeginEdit();
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (editableObject != null)
			{
				if (base.DialogResult == true)
				{
					try
					{
						editableObject.EndEdit();
					}
					catch (OperationCanceledException)
					{
						// An OperationCanceledException from EndEdit keeps the window open with
						// the edit still pending.
						e.Cancel = true;
					}
				}
				else
				{
					editableObject.CancelEdit();
				}
			}
		}
	}
}
