/*
 * Backs the tune editor window. It wraps a LocalTune's XmlTune in EditableTuneData, turns each
 * table into a view model of its own type grouped by table group, and offers commands to save,
 * reset, flash, load a ROM file and close. Both public constructors set LocalTune and tuneData
 * before calling Initialize, because the table groups, the comparison list and PlatformDefinition
 * all read them. The change-tracking mode picks what the tables are compared against: stock, last
 * saved or another tune. Saves and mode changes reload that reference and refresh every binding,
 * and a CloseMessage from the messenger closes the editor without the save question.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Data.LocalData;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Licensing;
using MidaRo.Business.Vehicles;
using MidaRo.FrontEnd.Common;
using GalaSoft.MvvmLight.Messaging;
using License = MidaRo.Business.Licensing.License;


namespace MidaRo.FrontEnd.TuneEditor
{
	internal partial class TuneEditorViewModel : BaseViewModel
	{
		private IUIContext uiContext;
		private EditableTuneData tuneData;
		/// <summary>
		/// Set only by ForceClose; once true, CheckIfWindowCanBeClosed stops asking about unsaved
		/// changes.
		/// </summary>
		private bool forceClose;
		/// <summary>
		/// Marks edits to Name, Description and Version, which tuneData does not track; IsModified
		/// combines it with the table edits, and both save paths clear it.
		/// </summary>
		private bool isModified;

		private LocalTune localTune;
		private IEnumerable<TableGroupViewModel> tableGroups;
		/// <summary>
		/// What the view lists: either TableGroups itself or a filtered sequence built by
		/// TableSearchString.
		/// </summary>
		private IEnumerable<TableGroupViewModel> searchTableGroups;
		private TableDataViewModel selectedTable;
		private string tableSearchString;
		private List<ComparisonTuneViewModel> tunesForComparison;

		/// <summary>
		/// Chooses the reference data that EditableTuneData compares the edited tables against.
		/// </summary>
		private enum ChangeTrackingMode
		{
			Stock,
			LastSaved,
			Tune
		}

		/// <summary>
		/// Starts as Stock, the enum's default value, until the view picks another mode.
		/// </summary>
		private ChangeTrackingMode changeTracking;
		private ComparisonTuneViewModel tuneForComparison;
		private bool areAnyTunesForComparison;
		private E85CalcViewModel e85Calc = new E85CalcViewModel();

		private TuneEditorViewModel(IUIContext uiContext)
		{
			this.uiContext = uiContext;
		}

		public TuneEditorViewModel(string platformCode, string modelCode, IUIContext uiContext) : this(uiContext)
		{
			this.LocalTune = new LocalTune() {Platform = platformCode, ModelCode = modelCode};
			this.tuneData = this.LocalTune.XmlTune.GetEditableData(VehicleManager.Instance.CurrentVehicle, UserSettings.Current, License.Current);
			// A weak handler, so tuneData holding this subscription does not keep the view model
			// alive after the window goes.
			WeakEventManager<EditableTuneData, PropertyChangedEventArgs>.AddHandler(this.tuneData, nameof(EditableTuneData.PropertyChanged), this.tuneData_PropertyChanged);

			this.Initialize();
		}

		public TuneEditorViewModel(LocalTune localTune, IUIContext uiContext) : this(uiContext)
		{
			this.LocalTune = localTune;
			this.tuneData = this.LocalTune.XmlTune.GetEditableData(VehicleManager.Instance.CurrentVehicle, UserSettings.Current, License.Current);
			WeakEventManager<EditableTuneData, PropertyChangedEventArgs>.AddHandler(this.tuneData, nameof(EditableTuneData.PropertyChanged), this.tuneData_PropertyChanged);

			this.Initialize();

			// When loading the stored tables required adjustment, the adjusted data is saved at
			// once so the stored tune matches what the editor shows.
			if (this.tuneData.WasInterpolated)
			{
				this.Save();
				this.uiContext.ShowInformationMessage("Your tune had to be adjusted slightly, but was saved successfully. You might wish to verify it.");
			}
		}

		/// <summary>
		/// Taken from the editable data's model definition, not looked up from the stored platform
		/// code.
		/// </summary>
		private PlatformDefinition PlatformDefinition
		{
			get { return this.tuneData.ModelDefinition.Platform; }
		}

		protected override IEnumerable<string> RequiredColumns
		{
			get { return new[] {nameof(Name)}; }
		}

		internal LocalTune LocalTune
		{
			get => this.localTune;
			private set => this.localTune = value;
		}

		public IEnumerable<TableGroupViewModel> TableGroups
		{
			get => this.tableGroups;
			private set => this.tableGroups = value;
		}

		public IEnumerable<TableGroupViewModel> SearchTableGroups
		{
			get => this.searchTableGroups;
			private set
			{
				this.searchTableGroups = value;
				this.OnPropertyChanged(nameof(this.SearchTableGroups));
			}
		}

		public TableDataViewModel SelectedTable
		{
			get => this.selectedTable;
			set
			{
				this.selectedTable = value;
				this.OnPropertyChanged(nameof(this.SelectedTable));
			}
		}

		/// <summary>
		/// A blank or whitespace search restores all groups. Otherwise each group is rebuilt with
		/// only the tables whose name contains the text, ignoring case, and empty groups are
		/// dropped; searching "fuel" keeps a group only if one of its table names contains "fuel"
		/// in any case. The query is deferred, so MatchesSearchString reads the field each time the
		/// view enumerates it.
		/// </summary>
		public string TableSearchString
		{
			get => this.tableSearchString;
			set
			{
				this.tableSearchString = value;

				if (string.IsNullOrWhiteSpace(this.tableSearchString))
					this.SearchTableGroups = this.TableGroups;
				else
					this.SearchTableGroups = this.TableGroups
						.Select(tableGroup => new TableGroupViewModel(tableGroup.Name, tableGroup.Tables.Where(this.MatchesSearchString)))
						.Where(x => x.Tables.Any());

				this.OnPropertyChanged(nameof(this.TableSearchString));
			}
		}

		public bool IsModified
		{
			get
			{
				if (this.isModified)
					return true;
				return this.tuneData.IsModified;
			}
		}

		/// <summary>
		/// WindowTitle is built from Name, so it is raised as well.
		/// </summary>
		public string Name
		{
			get => this.LocalTune.XmlTune.Name;
			set
			{
				this.LocalTune.XmlTune.Name = value;
				this.isModified = true;
				this.OnPropertyChanged(nameof(this.Name));
				this.OnPropertyChanged(nameof(this.WindowTitle));
			}
		}

		/// <summary>
		/// Unlike Name, no change notification is raised here; only the modified flag is set.
		/// </summary>
		public string Description
		{
			get => this.LocalTune.XmlTune.Description;
			set
			{
				this.LocalTune.XmlTune.Description = value;
				this.isModified = true;
			}
		}

		public decimal Version
		{
			get => this.LocalTune.XmlTune.Version;
			set
			{
				this.LocalTune.XmlTune.Version = value;
				this.isModified = true;
			}
		}

		public string Author
		{
			get => this.LocalTune.XmlTune.Author;
		}

		public DateTime CreatedOn
		{
			get => this.LocalTune.XmlTune.CreatedOn;
		}

		public DateTime LastModifiedOn
		{
			get => this.LocalTune.XmlTune.LastModifiedOn;
		}

		/// <summary>
		/// Shows the platform's display name, falling back to the raw stored code when GetByCode
		/// finds no definition.
		/// </summary>
		public string Platform
		{
			get => PlatformDefinition.GetByCode(this.LocalTune.XmlTune.Platform)?.Name ?? this.LocalTune.XmlTune.Platform;
		}

		public string PlatformCode
		{
			get => this.LocalTune.XmlTune.Platform;
		}

		public string ModelCode
		{
			get => this.LocalTune.XmlTune.ModelCode;
		}

		public string WindowTitle
		{
			get { return this.Name + " (for " + this.Platform + ")"; }
		}

		/// <summary>
		/// All four mode flags are raised so the option that was just turned off also updates, then
		/// the reference data is reloaded for the new mode.
		/// </summary>
		private ChangeTrackingMode ChangeTracking
		{
			get => this.changeTracking;
			set
			{
				this.changeTracking = value;

				this.OnPropertyChanged(nameof(this.ShowChangesFromStock));
				this.OnPropertyChanged(nameof(this.ShowChangesFromLastSaved));
				this.OnPropertyChanged(nameof(this.ShowChangesFromAnotherTune));
				this.OnPropertyChanged(nameof(this.ShowChangesFromAnotherTunePanel));

				this.UpdateChangeTracking();
			}
		}

		/// <summary>
		/// Choosing a tune to compare with also switches the mode to Tune.
		/// </summary>
		public ComparisonTuneViewModel TuneForComparison
		{
			get => this.tuneForComparison;
			set
			{
				this.tuneForComparison = value;
				this.ChangeTracking = ChangeTrackingMode.Tune;

				this.OnPropertyChanged(nameof(this.TuneForComparison));

				this.UpdateChangeTracking();
			}
		}

		/// <summary>
		/// The other local tunes of this platform, which the view offers to compare with.
		/// </summary>
		public IEnumerable<ComparisonTuneViewModel> TunesForComparison => this.tunesForComparison;

		public bool AreAnyTunesForComparison
		{
			get => this.areAnyTunesForComparison;
			set
			{
				this.areAnyTunesForComparison = value;
				this.OnPropertyChanged(nameof(this.AreAnyTunesForComparison));
			}
		}

		/// <summary>
		/// Setting false is ignored; the mode changes only when another option is set true, as with
		/// radio buttons.
		/// </summary>
		public bool ShowChangesFromStock
		{
			get => this.changeTracking == ChangeTrackingMode.Stock;
			set
			{
				if (value)
					this.ChangeTracking = ChangeTrackingMode.Stock;
			}
		}

		public bool ShowChangesFromLastSaved
		{
			get => this.changeTracking == ChangeTrackingMode.LastSaved;
			set
			{
				if (value)
					this.ChangeTracking = ChangeTrackingMode.LastSaved;
			}
		}

		/// <summary>
		/// The choice of the tune to compare against shows while comparing against another tune.
		/// </summary>
		public bool ShowChangesFromAnotherTunePanel
		{
			get => this.changeTracking == ChangeTrackingMode.Tune;
		}

		public bool ShowChangesFromAnotherTune
		{
			get => this.changeTracking == ChangeTrackingMode.Tune;
			set
			{
				if (value)
					this.ChangeTracking = ChangeTrackingMode.Tune;
			}
		}

		public E85CalcViewModel E85Calc => this.e85Calc;

		public bool ShowE85CalculatorButton => this.PlatformDefinition.ShowE85Calculator;
		public bool ShowToolsGroup => this.ShowE85CalculatorButton;

		/// <summary>
		/// Reads and writes the user settings object directly; there is no backing field here.
		/// </summary>
		public bool AllowUnsafeValues
		{
			get { return UserSettings.Current.AllowUnsafeValuesInTuneEditor; }
			set
			{
				UserSettings.Current.AllowUnsafeValuesInTuneEditor = value;
				this.OnPropertyChanged(nameof(this.AllowUnsafeValues));
			}
		}

		private ICommand saveCommand;

		/// <summary>
		/// The command is built once on first access; it can run only while the tune is valid and
		/// has unsaved changes.
		/// </summary>
		public ICommand SaveCommand
		{
			get
			{
				if (this.saveCommand == null)
					this.saveCommand = new ActionCommand(param =>
					{
						this.Save();
					}, param => this.IsValid && this.IsModified);
				return this.saveCommand;
			}
		}

		private void Save()
		{
			using (var db = new LocalDataContext())
			{
				// A tune with ID 0 has no row yet and is added; otherwise the existing entity is
				// attached so SaveChanges updates its row.
				if (this.LocalTune.ID == 0)
					db.LocalTunes.Add(this.LocalTune);
				else
					db.Attach(this.LocalTune);

				// The tables are serialised into XmlTune before SynchronizeXmlToDB, which runs
				// before SaveChanges so the fresh data reaches the database.
				this.LocalTune.XmlTune.TableData = this.tuneData.SaveToBinaryData();
				this.LocalTune.XmlTune.LastModifiedOn = DateTime.Now;
				this.LocalTune.XmlTune.Author = License.Current.DisplayName;
				this.LocalTune.SynchronizeXmlToDB(true);
				db.SaveChanges();
			}

			// After the write, the current tables become the new last-saved baseline, and the
			// reference is reloaded so LastSaved mode compares against this save.
			this.tuneData.SaveUserChanges();
			this.isModified = false;
			this.UpdateChangeTracking();
			// Tells other listeners, such as a tune list, that this tune changed.
			Messenger.Default.Send(new TuneListChangedMessage { LocalTune = this.LocalTune });
			// An empty property name refreshes every binding, including IsModified and the dates.
			this.OnPropertyChanged(string.Empty);
		}

		private ICommand saveAsCommand;

		public ICommand SaveAsCommand
		{
			get
			{
				if (this.saveAsCommand == null)
					this.saveAsCommand = new ActionCommand(param =>
					{
						this.SaveAs();
					}, param => this.IsValid);
				return this.saveAsCommand;
			}
		}

		/// <summary>
		/// The save dialog is shown through this event, so SaveAs cannot proceed without a
		/// subscriber.
		/// </summary>
		private void SaveAs()
		{
			if (this.SaveTuneWindowRequested == null)
				throw new InvalidOperationException("No event has been registered to SaveTuneWindowRequested");

			var model = new SaveTuneViewModel();
			model.Name = this.Name;
			model.Description = this.Description;
			model.Version = this.Version;
			var args = new SaveTuneEventArgs { ViewModel = model, Confirmed = false };
			this.SaveTuneWindowRequested(this, args);

			// If the dialog is cancelled, the tune and its modified state are left as they were.
			if (!args.Confirmed) return;

			// Resetting the ID makes Add insert a new row; from here on this editor works on the
			// copy, and the previous row is left as last saved.
			this.LocalTune.ID = 0;

			using (var db = new LocalDataContext())
			{
				db.LocalTunes.Add(this.LocalTune);
				var xmlTune = this.LocalTune.XmlTune;
				xmlTune.TableData = this.tuneData.SaveToBinaryData();
				xmlTune.Name = model.Name;
				xmlTune.Description = model.Description;
				xmlTune.Version = model.Version;
				// The copy counts as a new tune, so its creation time is reset too.
				xmlTune.CreatedOn = DateTime.Now;
				xmlTune.LastModifiedOn = DateTime.Now;
				xmlTune.Author = License.Current.DisplayName;
				this.LocalTune.SynchronizeXmlToDB(true);
				db.SaveChanges();
			}

			this.tuneData.SaveUserChanges();
			this.isModified = false;
			this.UpdateChangeTracking();
			Messenger.Default.Send(new TuneListChangedMessage { LocalTune = this.LocalTune });
			this.OnPropertyChanged(string.Empty);
		}

		public event EventHandler<SaveTuneEventArgs> SaveTuneWindowRequested;

		private ICommand resetCommand;

		public ICommand ResetCommand
		{
			get
			{
				if (this.resetCommand == null)
					this.resetCommand = new ActionCommand(param =>
					{
						this.Reset();
					}, param => this.IsModified);
				return this.resetCommand;
			}
		}

		/// <summary>
		/// Discards table edits only; metadata edits and the isModified flag stay.
		/// </summary>
		private void Reset()
		{
			this.tuneData.ResetUserChanges();
		}

		private ICommand closeCommand;

		public ICommand CloseCommand
		{
			get
			{
				if (this.closeCommand == null)
					this.closeCommand = new ActionCommand(param =>
					{
						this.Close();
					});
				return this.closeCommand;
			}
		}

		/// <summary>
		/// Only raises RequestClose; the handler decides how to close, and the save question lives
		/// in CheckIfWindowCanBeClosed.
		/// </summary>
		private void Close()
		{
			if (this.RequestClose != null)
				this.RequestClose(this, new EventArgs());
		}

		public event EventHandler RequestClose;

		private ICommand flashCommand;

		public ICommand FlashCommand
		{
			get
			{
				if (this.flashCommand == null)
					this.flashCommand = new ActionCommand(param =>
					{
						this.Flash();
					}, param => this.CanFlash());
				return this.flashCommand;
			}
		}

		/// <summary>
		/// Saves first so the flash window receives the tables as just written.
		/// </summary>
		private void Flash()
		{
			this.Save();
			this.uiContext.ShowFlashWindow(this.LocalTune.XmlTune);
		}

		/// <summary>
		/// Flashing needs a connected vehicle whose platform matches this tune's (legacy codes
		/// included) and a license that permits that VIN.
		/// </summary>
		private bool CanFlash()
		{
			if (VehicleManager.Instance.CurrentVehicle != null)
				if (PlatformDefinition.GetByCodeOrLegacyCode(this.PlatformCode) == VehicleManager.Instance.CurrentVehicle.PlatformDefinition)
					return License.Current.CanFlashVIN(VehicleManager.Instance.CurrentVehicle.VIN);

			return false;
		}

		private ICommand shareCommand;

		public ICommand ShareCommand
		{
			get
			{
				if (this.shareCommand == null)
					this.shareCommand = new ActionCommand(param =>
					{
						this.Share();
					});
				return this.shareCommand;
			}
		}

		private void Share()
		{
			throw new MidaRorException("Tuning doesn't allow taking a ROM file at this point.");
		}

		private ICommand loadFromROMFileCommand;

		public ICommand LoadFromROMFileCommand
		{
			get
			{
				if (this.loadFromROMFileCommand == null)
					this.loadFromROMFileCommand = new ActionCommand(param =>
					{
						this.LoadFromROM();
					});
				return this.loadFromROMFileCommand;
			}
		}

		/// <summary>
		/// A null or empty file name means the dialog was cancelled, and nothing is loaded.
		/// </summary>
		private void LoadFromROM()
		{
			var fileName = uiContext.AskToOpenFile("ECU read (*.bin)|*.bin|All files (*.*)|*.*");
			if (!string.IsNullOrEmpty(fileName))
				tuneData.LoadFromROMFile(fileName);
		}

		private ICommand clearSearchCommand;

		public ICommand ClearSearchCommand
		{
			get
			{
				if (this.clearSearchCommand == null)
					this.clearSearchCommand = new ActionCommand(param => this.TableSearchString = null);
				return this.clearSearchCommand;
			}
		}

		/// <summary>
		/// Sets the flag first, so the close check that follows RequestClose skips the save
		/// question.
		/// </summary>
		private void ForceClose()
		{
			this.forceClose = true;
			this.RequestClose?.Invoke(this, null);
		}

		/// <summary>
		/// Chooses the view model by the table's runtime type; any other type throws, which would
		/// stop Initialize.
		/// </summary>
		private TableDataViewModel CreateTableDataViewModel(TableData tableData)
		{
			if (tableData is TableData1D t1d)
				return new TableData1DViewModel(t1d, this.uiContext);
			if (tableData is TableData2D t2d)
				return new TableData2DViewModel(t2d, this.uiContext);
			if (tableData is TableData3D t3d)
				return new TableData3DViewModel(t3d, this.uiContext);
			if (tableData is TableDataBlockToggle tb)
				return new TableDataBlockToggleViewModel(tb, this.uiContext);

			throw new ArgumentException("Unsupported type");
		}

		/// <summary>
		/// Forwards only ShowExperimentalTables, under the same name, so the view can bind to it
		/// through this view model.
		/// </summary>
		private void tuneData_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(EditableTuneData.ShowExperimentalTables))
				this.OnPropertyChanged(nameof(EditableTuneData.ShowExperimentalTables));
		}

		/// <summary>
		/// Cancel returns false and keeps the window open. Yes saves and then closes (an invalid tune
		/// stays open), and No closes without saving. A forced close skips the question.
		/// </summary>
		public bool CheckIfWindowCanBeClosed()
		{
			if (!this.forceClose && this.IsModified)
			{
				var result = this.uiContext.AskForConfirmationWithCancel("Do you want to save your changes before closing the window?");
				if (!result.HasValue)
					return false;
				else if (result.Value)
				{
					// A tune that Save could not take (no name) keeps the window open to be fixed.
					if (!this.IsValid)
						return false;
					this.Save();
				}
			}

			return true;
		}

		/// <summary>
		/// In Tune mode with no tune chosen, the previous reference is kept; a null property name
		/// then refreshes every binding.
		/// </summary>
		public void UpdateChangeTracking()
		{
			switch (this.ChangeTracking)
			{
				case ChangeTrackingMode.Stock:
					this.tuneData.LoadReferenceStock();
					break;
				case ChangeTrackingMode.LastSaved:
					this.tuneData.LoadReferenceLastSaved();
					break;
				case ChangeTrackingMode.Tune:
					if (this.TuneForComparison != null)
						this.tuneData.LoadReference(this.TuneForComparison.Tune.XmlTune.TableData, this.TuneForComparison.Tune.XmlTune.ModelCode);
					break;
			}

			this.OnPropertyChanged(null);
		}

		/// <summary>
		/// Called only with a non-blank search string, since the blank case never filters.
		/// </summary>
		private bool MatchesSearchString(TableDataViewModel t)
		{
			return t.TableName.IndexOf(this.tableSearchString, StringComparison.InvariantCultureIgnoreCase) >= 0;
		}

		/// <summary>
		/// Builds the table groups (in the model's order), lists the other tunes of the platform for
		/// comparison and closes the editor when the tune list asks editors to close.
		/// </summary>
		private void Initialize()
		{
			// GroupBy keeps groups in the order their first table appears, and tables keep their
			// order inside each group.
			this.TableGroups = this.tuneData.Tables
				.Select(this.ToTableDataViewModel)
				.GroupBy(t => t.TableGroup)
				.Select(g => new TableGroupViewModel(g.Key, g.ToArray()))
				.ToArray();
			this.SearchTableGroups = this.TableGroups;
			this.SelectedTable = this.TableGroups.SelectMany(g => g.Tables).FirstOrDefault();

			PlatformDefinition platform = this.PlatformDefinition;
			using (var db = new LocalDataContext())
			{
				// The ID filter and ordering run in the database without tracking; the platform
				// match uses GetByCodeOrLegacyCode, so it runs in memory after ToList and lets
				// tunes stored under a legacy code match too.
				this.tunesForComparison = db.LocalTunes.AsNoTracking()
					.Where(t => t.ID != this.LocalTune.ID)
					.OrderBy(t => t.Name)
					.ToList()
					.Where(t => PlatformDefinition.GetByCodeOrLegacyCode(t.Platform) == platform)
					.Select(t => new ComparisonTuneViewModel(t))
					.ToList();
			}
			this.AreAnyTunesForComparison = this.tunesForComparison.Any();

			// Registers this instance for CloseMessage, handled by ReceiveMessage.
			Messenger.Default.Register<CloseMessage>(this, this.ReceiveMessage);
		}

		/// <summary>
		/// The number format of the cell chart's labels.
		/// </summary>
		internal static string CellChartLabelFormat = "0.##";

		/// <summary>
		/// Lets the constructor's query pass the factory as a method group.
		/// </summary>
		private TableDataViewModel ToTableDataViewModel(TableData tableData)
		{
			return this.CreateTableDataViewModel(tableData);
		}

		private void ReceiveMessage(CloseMessage message)
		{
			this.ForceClose();
		}
	}
}
