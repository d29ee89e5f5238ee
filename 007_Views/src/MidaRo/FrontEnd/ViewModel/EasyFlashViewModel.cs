/*
 * Drives an easy-flash screen with two tune lists: a remote search through TuneDBManager for the
 * selected platform and keywords, and a local list read from LocalDataContext and filtered by
 * local keywords and, optionally, the current vehicle's platform. The constructor picks the
 * starting platform, then starts both loads as ObservableTask wrappers. Remote searches replace
 * SearchResults with a new task. Local refreshes attach a new load to the existing LocalTunes task
 * and refill its collection. Filter, display and layout choices are saved to UserSettings, and
 * messenger registrations keep the car filter and local list in step with vehicle, tune-list,
 * close and other instances' filter changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using MidaRo.Business.Common;
using MidaRo.Business.Data.TuneDB;
using MidaRo.Business.Data.LocalData;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Vehicles;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Licensing;

namespace MidaRo.FrontEnd.ViewModel
{
	class EasyFlashViewModel : ViewModelBase
	{
		private IUIContext uiContext;
		private string searchKeywords;
		private string localSearchKeywords;
		private bool currentCarFilter;
		private ListDisplayType localTunesDisplayType;
		private bool enableCurrentCarFilter;
		private ObservableTask<IEnumerable<EasyFlashTuneViewModel>> searchResults;
		/// <summary>
		/// Kept for the life of the view model, since UpdateLocalTunes attaches new loads to it
		/// rather than replacing it.
		/// </summary>
		private ObservableTask<ObservableCollection<LocalTuneViewModel>> localTunes;
		private IEnumerable<PlatformViewModel> availablePlatforms;
		private bool moreThanOnePlatformAvailable;
		private PlatformViewModel selectedPlatform;

		private ICommand importTuneCommand;
		private ICommand newTuneCommand;
		private ICommand findTunesCommand;
		private ICommand findLocalTunesCommand;
		private UserSettings userSettings;

		public EasyFlashViewModel(IUIContext uiContext, UserSettings userSettings)
		{
			this.uiContext = uiContext;
			this.userSettings = userSettings;
			// Platforms are sorted by name, so FirstOrDefault later means the alphabetically first
			// platform.
			AvailablePlatforms = License.Current.AllowedInstalledPlatforms.Select(p => new PlatformViewModel(p)).OrderBy(p => p.Name).ToArray();
			MoreThanOnePlatformAvailable = AvailablePlatforms.Count() > 1;
            // The current vehicle's platform wins. If a vehicle exists but its platform is not in
            // the list, the saved code is not tried and the first platform is used instead.
            if (VehicleManager.Instance.CurrentVehicle != null)
			{
				var platform = AvailablePlatforms.SingleOrDefault(p => p.Code == VehicleManager.Instance.CurrentVehicle.Platform);
				if (platform != null)
				{
					// Setting the field skips the property setter, so nothing is saved and no
					// search starts here.
					selectedPlatform = platform;
				}
			}
			else if (!string.IsNullOrEmpty(UserSettings.Current.LastPlatformCode))
			{
				var platform = AvailablePlatforms.SingleOrDefault(p => p.Code == UserSettings.Current.LastPlatformCode);
				if (platform != null)
				{
					selectedPlatform = platform;
				}
			}
			if (SelectedPlatform == null)
			{
				// The property setter saves this choice as LastPlatformCode and starts a search.
				SelectedPlatform = AvailablePlatforms.FirstOrDefault();
			}
			var license = License.Current;
			// Here the filter needs a current vehicle and a license with unlimited flashing or at
			// least one listed vehicle. After a vehicle change, only the vehicle's presence is
			// checked.
			enableCurrentCarFilter = VehicleManager.Instance.CurrentVehicle != null && (license.UnlimitedFlashing || license.Vehicles.Count() > 0);
			// The saved preference applies only when the filter is enabled.
			currentCarFilter = enableCurrentCarFilter && userSettings.CurrentCarFilter;
			localTunesDisplayType = userSettings.LocalTunesDisplayType;
			LocalTunes = new ObservableTask<ObservableCollection<LocalTuneViewModel>>(LoadLocalTunes());
			SearchResults = new ObservableTask<IEnumerable<EasyFlashTuneViewModel>>(FindTunes());
			// Registered after LocalTunes is assigned, so UpdateLocalTunes always has a task to
			// attach to.
			MessengerInstance.Register<CloseMessage>(this, message => UpdateLocalTunes());
			MessengerInstance.Register<TuneListChangedMessage>(this, message => UpdateLocalTunes());
			MessengerInstance.Register<VehicleChangedMessage>(this, message => UpdateCurrentCarFilter());
			MessengerInstance.Register<CarFilterChangedMessage>(this, CurrentCarFilterChanged);
		}

		/// <summary>
		/// Raises no change notification. The value is read only when FindTunes runs.
		/// </summary>
		public string SearchKeywords
		{
			get
			{
				return searchKeywords;
			}
			set
			{
				searchKeywords = value;
			}
		}

		public string LocalSearchKeywords
		{
			get
			{
				return localSearchKeywords;
			}
			set
			{
				localSearchKeywords = value;
			}
		}

		public bool CurrentCarFilter
		{
			get
			{
				return currentCarFilter;
			}
			set
			{
				// After saving and reloading, the change is broadcast with Sender set, so this
				// instance ignores its own message in CurrentCarFilterChanged.
				Set(ref currentCarFilter, value, false, "CurrentCarFilter");
				userSettings.CurrentCarFilter = value;
				userSettings.SaveSettings(false);
				UpdateLocalTunes();
				MessengerInstance.Send(new CarFilterChangedMessage { Sender = this });
			}
		}

		public ListDisplayType LocalTunesDisplayType
		{
			get
			{
				return localTunesDisplayType;
			}
			set
			{
				Set(ref localTunesDisplayType, value, false, nameof(LocalTunesDisplayType));
				userSettings.LocalTunesDisplayType = value;
				userSettings.SaveSettings(false);
			}
		}

		public bool EnableCurrentCarFilter
		{
			get
			{
				return enableCurrentCarFilter;
			}
			private set
			{
				Set(ref enableCurrentCarFilter, value, false, nameof(EnableCurrentCarFilter));
			}
		}

		public ObservableTask<IEnumerable<EasyFlashTuneViewModel>> SearchResults
		{
			get
			{
				return searchResults;
			}
			private set
			{
				Set(ref searchResults, value, false, nameof(SearchResults));
			}
		}

		public ObservableTask<ObservableCollection<LocalTuneViewModel>> LocalTunes
		{
			get
			{
				return localTunes;
			}
			private set
			{
				Set(ref localTunes, value, false, nameof(LocalTunes));
			}
		}

		/// <summary>
		/// Stored only in settings and saved on every set, with no change notification.
		/// </summary>
		public double LocalTunesAreaHeight
		{
			get
			{
				return userSettings.EasyFlashLocalTunesAreaHeight;
			}
			set
			{
				userSettings.EasyFlashLocalTunesAreaHeight = value;
				userSettings.SaveSettings(false);
			}
		}

		public IEnumerable<PlatformViewModel> AvailablePlatforms
		{
			get
			{
				return availablePlatforms;
			}
			private set
			{
				availablePlatforms = value;
			}
		}

		public bool MoreThanOnePlatformAvailable
		{
			get
			{
				return moreThanOnePlatformAvailable;
			}
			private set
			{
				moreThanOnePlatformAvailable = value;
			}
		}

		public PlatformViewModel SelectedPlatform
		{
			get
			{
				return selectedPlatform;
			}
			set
			{
				Set(ref selectedPlatform, value, false, nameof(SelectedPlatform));
				if (selectedPlatform != null)
				{
					userSettings.LastPlatformCode = selectedPlatform.Code;
					userSettings.SaveSettings(false);
				}
				// A null platform still starts a search, and that search yields null.
				SearchResults = new ObservableTask<IEnumerable<EasyFlashTuneViewModel>>(FindTunes());
			}
		}

		private void CurrentCarFilterChanged(CarFilterChangedMessage message)
		{
			if (message.Sender == this)
			{
				return;
			}
			// Writes the field instead of the property, so no settings save or new broadcast
			// follows and messages don't bounce between instances.
			currentCarFilter = EnableCurrentCarFilter && userSettings.CurrentCarFilter;
			RaisePropertyChanged("CurrentCarFilter");
			UpdateLocalTunes();
		}

		private void UpdateCurrentCarFilter()
		{
			EnableCurrentCarFilter = VehicleManager.Instance.CurrentVehicle != null;
			if (!EnableCurrentCarFilter)
			{
				// Uses the property, so false is saved, the local list reloads and other instances
				// are told.
				CurrentCarFilter = false;
			}
		}

		private async Task<IEnumerable<EasyFlashTuneViewModel>> FindTunes()
		{
			if (SelectedPlatform != null)
			{
				var tunes = await TuneDBManager.FindTunesAsync(SelectedPlatform.Code, SearchKeywords).ConfigureAwait(false);
				// Select is deferred, so new EasyFlashTuneViewModel objects are built each time
				// the result is enumerated.
				return tunes.Select(tune => new EasyFlashTuneViewModel(tune, uiContext, this));
			}
			// Null rather than an empty list when no platform is selected.
			return null;
		}

		private async Task<ObservableCollection<LocalTuneViewModel>> LoadLocalTunes()
		{
			using (var dataContext = new LocalDataContext())
			{
				var tunes = dataContext.LocalTunes.AsQueryable();
				if (!string.IsNullOrEmpty(LocalSearchKeywords))
				{
					// Both sides are lower-cased, so the match ignores case, e.g. "turbo" finds
					// "Stage TURBO".
					tunes = tunes.Where(t => t.Name.ToLower().Contains(LocalSearchKeywords.ToLower()) || t.Description.ToLower().Contains(LocalSearchKeywords.ToLower()));
				}
				if (CurrentCarFilter)
				{
					// CurrentVehicle is read when the query is built, which is inside this load.
					tunes = tunes.Where(t => t.Platform == VehicleManager.Instance.CurrentVehicle.Platform);
				}
				// Newest first. The array is materialised before the context is disposed, and no
				// tracking is needed for a read-only list.
				var localTunes = await tunes.AsNoTracking().OrderByDescending(t => t.LastModifiedOn).ToArrayAsync().ConfigureAwait(false);
				return new ObservableCollection<LocalTuneViewModel>(localTunes.Select(t => new LocalTuneViewModel(t, uiContext)));
			}
		}

		public ICommand ImportTuneCommand
		{
			get
			{
				if (importTuneCommand == null)
				{
					// Created once on first access and reused afterwards.
					importTuneCommand = new RelayCommand(() => ImportTune());
				}
				return importTuneCommand;
			}
		}

		private void ImportTune()
		{
			// A null name means the user cancelled the dialog.
			var tuneFileName = uiContext.AskToOpenFile(@"tunFiles (*.tun)|*.tun");
			if (tuneFileName != null)
			{
				try
				{
					TuneStorage.ImportTune(tuneFileName);
					UpdateLocalTunes();
				}
				catch (Exception ex)
				{
					// On failure the error is shown and the list is not refreshed.
					DialogService.GetInstance().ShowExceptionMessage(ex);
				}
			}
		}

		public ICommand NewTuneCommand
		{
			get
			{
				// Without edit rights the getter returns null, so no command is bound. The check
				// runs on every read.
				if (License.Current.CanEditTunes)
				{
					if (newTuneCommand == null)
					{
						newTuneCommand = new RelayCommand(() => NewTune());
					}
					return newTuneCommand;
				}
				return null;
			}
		}

		private void NewTune()
		{
			string platformCode;
			string modelCode = null;
			// GenericLab builds choose both platform and model. Other builds choose only a
			// platform and pass a null model.
			if (License.Current.BuildType == BuildType.GenericLab)
			{
				if (!uiContext.ChoosePlatformAndModel(out platformCode, out modelCode))
				{
					return;
				}
			}
			else
			{
				if (MoreThanOnePlatformAvailable)
				{
					try
					{
						platformCode = uiContext.ChoosePlatform(@"Choose a platform for the new Tune");
					}
					catch (OperationCanceledException)
					{
						// Cancelling the platform chooser abandons the new tune.
						return;
					}
				}
				else
				{
					// With a single platform the user is not asked; with none, nothing opens.
					platformCode = AvailablePlatforms.FirstOrDefault()?.Code;
				}
			}
			if (!string.IsNullOrEmpty(platformCode))
			{
				uiContext.ShowNewTuneEditor(platformCode, modelCode);
			}
		}

		public ICommand FindTunesCommand
		{
			get
			{
				if (findTunesCommand == null)
				{
					// Each run replaces SearchResults with a new task using the current
					// SearchKeywords.
					findTunesCommand = new RelayCommand(() => SearchResults = new ObservableTask<IEnumerable<EasyFlashTuneViewModel>>(FindTunes()));
				}
				return findTunesCommand;
			}
		}

		public ICommand FindLocalTunesCommand
		{
			get
			{
				if (findLocalTunesCommand == null)
				{
					findLocalTunesCommand = new RelayCommand(() => UpdateLocalTunes());
				}
				return findLocalTunesCommand;
			}
		}

		internal void UpdateLocalTunes()
		{
			// The callback clears the existing collection and adds each loaded tune, so the same
			// collection instance is refilled rather than replaced.
			localTunes.Attach(LoadLocalTunes(), (current, loaded) =>
			{
				current.Clear();
				foreach (var tune in loaded)
				{
					current.Add(tune);
				}
			});
		}
	}
}
