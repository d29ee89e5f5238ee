/*
 * Hosts the tune editor: a ribbon window whose data context is a TuneEditorViewModel and whose
 * docking panes show the selected table. Each table view-model type maps to a main view and a side
 * view. When SelectedTable changes, the matching pair is made visible, the others are collapsed,
 * and the table becomes their data context. The docking layout is restored from user settings at
 * start if its pane tags match, and is saved back on close, which also disposes the view model and
 * drops messenger registrations. Axis-editing messages open a modal axis editor owned by this
 * window.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using MidaRo.Business.Common;
using MidaRo.Business.Data.LocalData;
using MidaRo.FrontEnd.TuneEditor;

namespace Views
{
	public sealed partial class TuneEditorWindow : RadRibbonWindow
	{
		/// <summary>
		/// Keyed by the exact runtime type of a table view model; GetMainView and GetSideView index
		/// it directly, so a table of any other type throws KeyNotFoundException. The 1D and
		/// block-toggle entries share one side view.
		/// </summary>
		private readonly Dictionary<Type, ViewPair> viewPairs = new Dictionary<Type, ViewPair>();

		internal TuneEditorWindow(string path, string name)
		{
			Initialize(new TuneEditorViewModel(path, name, DialogService.GetInstance()));
		}

		internal TuneEditorWindow(LocalTune tune)
		{
			Initialize(new TuneEditorViewModel(tune, DialogService.GetInstance()));
		}

		internal TuneEditorViewModel GetViewModel()
		{
			return (TuneEditorViewModel)base.DataContext;
		}

		/// <summary>
		/// Both constructors end here; the view model's events are hooked before it becomes the
		/// data context, and the pairs must be filled before the final SelectedTable call reads
		/// them.
		/// </summary>
		private void Initialize(TuneEditorViewModel viewModel)
		{
			InitializeComponent();
			viewModel.RequestClose += this.OnRequestClose;
			viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
			viewModel.SaveTuneWindowRequested += this.OnSaveTuneWindowRequested;
			base.DataContext = viewModel;
			this.viewPairs[typeof(TableData1DViewModel)] = new ViewPair
			{
				MainView = this.Table1DView,
				SideView = this.SharedValueView
			};
			this.viewPairs[typeof(TableData2DViewModel)] = new ViewPair
			{
				MainView = this.Table2DView,
				SideView = this.Table2DSideView
			};
			this.viewPairs[typeof(TableData3DViewModel)] = new ViewPair
			{
				MainView = this.Table3DView,
				SideView = this.Table3DSideView
			};
			this.viewPairs[typeof(TableDataBlockToggleViewModel)] = new ViewPair
			{
				MainView = this.BlockToggleView,
				SideView = this.SharedValueView
			};
			// A saved layout is applied only if it parses and passes IsLayoutCompatible; any
			// exception from bad XML or loading is swallowed, so the layout from the markup stays.
			string savedLayout = UserSettings.Current.TuneEditorLayout;
			if (!string.IsNullOrWhiteSpace(savedLayout))
			{
				try
				{
					using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(savedLayout)))
					{
						XDocument layout = XDocument.Load(memoryStream);
						if (this.IsLayoutCompatible(layout))
						{
							// XDocument.Load has read the stream to its end, so it is rewound
							// before the docking host reads the same bytes.
							memoryStream.Seek(0L, SeekOrigin.Begin);
							this.DockingHost.LoadLayout(memoryStream);
						}
					}
				}
				catch
				{
				}
			}
			// This runs after the layout is loaded, so a restored layout can't bring the pane
			// back.
			if (!GetViewModel().ShowE85CalculatorButton)
			{
				E85CalculatorPane.IsHidden = true;
			}
			// The ribbon's value box gives the value that Write puts into the selected cells.
			this.ValueUpDown.ValueChanged += (s, e) => this.Table2DView.TableGrid.DirectValue = this.Table3DView.TableGrid.DirectValue = (float)e.NewValue;
			// Registrations are keyed on this window and removed in OnClosed; both message types
			// open the same axis editor.
			Messenger.Default.Register<EditAxis2DMessage>(this, this.OnEditAxisRequested);
			Messenger.Default.Register<EditAxes3DMessage>(this, this.OnEditAxisNotification);
			// The view model selected its first table before this window subscribed, so it is shown
			// here.
			this.OnViewModelPropertyChanged(viewModel, new PropertyChangedEventArgs(nameof(TuneEditorViewModel.SelectedTable)));
		}

		/// <summary>
		/// Compares the sorted Tag strings of the host's panes with the sorted tag values in the
		/// saved XML, so it matches only if both hold the same names the same number of times.
		/// Example: panes A, B, C against saved C, A, B match; a saved layout lacking B, or with an
		/// extra D, is rejected.
		/// </summary>
		private bool IsLayoutCompatible(XDocument layout)
		{
			return (from l in this.DockingHost.Panes
				select l.Tag as string into t
				orderby t
				select t).SequenceEqual(from t in layout.Descendants("TuneEditorDocumentHostSerializationTag")
				select t.Element(LayoutSerializationSettings.TagName).Value into t
				orderby t
				select t);
		}

		/// <summary>
		/// Blocks on a modal SaveTuneWindow and reports through args whether it was confirmed; a
		/// dialog closed with no result counts as not confirmed.
		/// </summary>
		private void OnSaveTuneWindowRequested(object sender, SaveTuneEventArgs args)
		{
			args.Confirmed = new SaveTuneWindow(args.ViewModel)
			{
				Owner = this
			}.ShowDialog().GetValueOrDefault();
		}

		/// <summary>
		/// Only SelectedTable changes matter. A table swaps its main and side views in and the
		/// visible ones out, then becomes data context of both and of SelectedTableHost; a null
		/// selection collapses every view.
		/// </summary>
		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(e.PropertyName == "SelectedTable"))
			{
				return;
			}
			if (GetViewModel().SelectedTable != null)
			{
				FrameworkElement mainView = this.GetMainView(GetViewModel().SelectedTable);
				FrameworkElement visibleMainView = this.GetVisibleMainView();
				// Views are toggled only when the type changes; two tables of the same type reuse
				// one view, with just the data context replaced.
				if (mainView != visibleMainView)
				{
					if (visibleMainView != null)
					{
						visibleMainView.Visibility = Visibility.Collapsed;
					}
					mainView.Visibility = Visibility.Visible;
				}
				mainView.DataContext = GetViewModel().SelectedTable;
				FrameworkElement sideView = this.GetSideView(GetViewModel().SelectedTable);
				FrameworkElement visibleSideView = this.GetVisibleSideView();
				// The side view can be shared, as between 1D and block-toggle tables, so switching
				// between those types leaves it visible untouched.
				if (sideView != visibleSideView)
				{
					if (visibleSideView != null)
					{
						visibleSideView.Visibility = Visibility.Collapsed;
					}
					if (sideView != null)
					{
						sideView.Visibility = Visibility.Visible;
					}
				}
				if (sideView != null)
				{
					sideView.DataContext = GetViewModel().SelectedTable;
				}
				SelectedTableHost.DataContext = GetViewModel().SelectedTable;
				return;
			}
			this.HideMainViews();
			this.HideSideViews();
			SelectedTableHost.DataContext = null;
		}

		private FrameworkElement GetMainView(TableDataViewModel table)
		{
			return this.viewPairs[table.GetType()].MainView;
		}

		/// <summary>
		/// Returns the first visible main view in dictionary order, or null when none is visible.
		/// </summary>
		private FrameworkElement GetVisibleMainView()
		{
			return (from pair in this.viewPairs.Values
				select pair.MainView).FirstOrDefault((FrameworkElement element) => element.Visibility == Visibility.Visible);
		}

		private void HideMainViews()
		{
			using (IEnumerator<FrameworkElement> enumerator = (from pair in this.viewPairs.Values
				select pair.MainView).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Visibility = Visibility.Collapsed;
				}
			}
		}

		private FrameworkElement GetSideView(TableDataViewModel table)
		{
			return this.viewPairs[table.GetType()].SideView;
		}

		private FrameworkElement GetVisibleSideView()
		{
			return (from pair in this.viewPairs.Values
				select pair.SideView).FirstOrDefault((FrameworkElement element) => element.Visibility == Visibility.Visible);
		}

		private void HideSideViews()
		{
			using (IEnumerator<FrameworkElement> enumerator = (from pair in this.viewPairs.Values
				select pair.SideView).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void OnRequestClose(object sender, EventArgs args)
		{
			base.Close();
		}

		/// <summary>
		/// Saves the docking layout as a UTF-8 string in user settings for the next window's
		/// constructor to read, then disposes the view model if it is disposable.
		/// </summary>
		private void OnClosed(object sender, EventArgs args)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				this.DockingHost.SaveLayout(memoryStream);
				UserSettings.Current.TuneEditorLayout = Encoding.UTF8.GetString(memoryStream.ToArray());
				UserSettings.Current.SaveSettings(false);
			}
			(base.DataContext as IDisposable)?.Dispose();
			// Without this the messenger would keep routing axis messages to a closed window.
			Messenger.Default.Unregister(this);
		}

		/// <summary>
		/// Cancels selection of a panel item that has no parent, so only nested items in the
		/// navigation panel can be selected, not top-level ones.
		/// </summary>
		private void OnNavigationPreviewSelectionChanged(object sender, SelectionChangedEventArgs args)
		{
			if ((this.NavigationPanel.ContainerFromItemRecursive(args.AddedItems[0]) as RadPanelBarItem).ParentItem == null)
			{
				args.Handled = true;
			}
		}

		/// <summary>
		/// The view model decides whether the window may close; with no view model the close goes
		/// ahead.
		/// </summary>
		private void OnClosing(object sender, CancelEventArgs e)
		{
			if (GetViewModel() != null)
			{
				e.Cancel = !GetViewModel().CheckIfWindowCanBeClosed();
			}
			else
			{
				e.Cancel = false;
			}
		}

		/// <summary>
		/// Opens a modal axis editor for the message's table, resolving the UI context from the
		/// service locator.
		/// </summary>
		private void OnEditAxisRequested(EditAxis2DMessage message)
		{
			new EditAxisWindow(new EditAxisViewModel(message.TableData, ServiceLocator.Current.GetInstance<IUIContext>()))
			{
				Owner = this
			}.ShowDialog();
		}

		/// <summary>
		/// Same editor as for 2D axes, here for a 3D table's axes.
		/// </summary>
		private void OnEditAxisNotification(EditAxes3DMessage message)
		{
			new EditAxisWindow(new EditAxisViewModel(message.TableData, ServiceLocator.Current.GetInstance<IUIContext>()))
			{
				Owner = this
			}.ShowDialog();
		}
	}
}
