/*
 * Wraps one stored DataLog row for a list that can be edited in place. Name and Description are
 * working copies: CancelEdit refills them from the entity, and EndEdit writes them back through a
 * fresh LocalDataContext. The full log is read from the database only on the first access to
 * BaseDataLog, which may also correct and save the stored platform code. LoadCommand sends that
 * loaded log out through the messenger.
 */
using System;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Data.LocalData;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class DBDatalogViewModel : ViewModelBase, IEditableObject
    {
        private Business.Common.IUIContext uiContext;
        /// <summary>
        /// The constructor copies the editable fields from the entity, so the view starts with the
        /// stored values.
        /// </summary>
        public DBDatalogViewModel(DataLog dataLogEntity, Business.Common.IUIContext uiContext)
        {
            this.DataLogEntity = dataLogEntity;
            this.uiContext = uiContext;
            this.FillValues();
        }

        public DataLog DataLogEntity { get; private set; }

        /// <summary>
        /// Edits land here, not on the entity, until EndEdit copies them across.
        /// </summary>
        private string name;

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
            }
        }

        private string description;

        public string Description
        {
            get { return this.description; }
            set
            {
                this.description = value;
            }
        }

        public DateTime RecordedOn
        {
            get
            {
                return this.DataLogEntity.CreatedOn;
            }
        }

        public string Platform
        {
            get
            {
                // The code is looked up on each read, so after BaseDataLog saves a new code this
                // returns the new name. It returns an empty string when no definition matches.
                var platformDefinition = Business.Data.ECU.PlatformDefinition.GetByCode(this.DataLogEntity.Platform);
                return platformDefinition?.Name ?? string.Empty;
            }
        }

        public string VIN
        {
            get
            {
                return this.DataLogEntity.VIN;
            }
        }

        private Business.Data.Logging.BaseDataLog baseDataLog;

        public Business.Data.Logging.BaseDataLog BaseDataLog
        {
            get
            {
                // On the first call the log with its PIDs is read, along with its entries ordered
                // by Time. Both reads are untracked and finish before the context is disposed.
                // Later calls return the cached instance.
                if (this.baseDataLog == null)
                {
                    DataLog baseDataLogEntity;
                    DataLogEntry[] baseDataLogEntries;
                    using (LocalDataContext context = new LocalDataContext())
                    {
                        baseDataLogEntity =
                            context.DataLogs.Include(dL => dL.DataLogPIDs).AsNoTracking().First(dL => dL.ID == DataLogEntity.ID);
                        baseDataLogEntries = context.DataLogEntries.Where(e => e.DataLogID == DataLogEntity.ID).OrderBy(e => e.Time).AsNoTracking().ToArray();
                    }

                    Business.Data.Logging.BaseDataLog newDatalog = new Business.Data.Logging.BaseDataLog();
                    // The loader calls this to ask the user for a platform when it cannot resolve
                    // one itself.
                    newDatalog.UnknownPlatformSelector = () => uiContext.ChoosePlatform(Resources.Resources.DataLogs_Platform_Unknown);
                    newDatalog.LoadFromDB(baseDataLogEntity, baseDataLogEntries);

                    // When loading settles on a different platform code, the entity is attached to
                    // a new context so that the assignment is tracked and saved. Platform is then
                    // raised so bound views refresh.
                    if (this.DataLogEntity.Platform != newDatalog.Platform)
                    {
                        using (var context = new LocalDataContext())
                        {
                            context.DataLogs.Attach(this.DataLogEntity);
                            this.DataLogEntity.Platform = newDatalog.Platform;
                            context.SaveChanges();
                        }

                        RaisePropertyChanged(nameof(Platform));
                    }

                    this.baseDataLog = newDatalog;
                }

                return this.baseDataLog;
            }
        }

        private string parameterNames;

        public string ParameterNames
        {
            get
            {
                if (this.parameterNames == null)
                {
                    // Offsets are made distinct, so a log holding offsets 3, 3 and 7 yields two
                    // parameters.
                    var parameters = this.DataLogEntity.DataLogPIDs.Select(pid => pid.Offset).Distinct().ToArray();
                    var platformDefinition = Business.Data.ECU.PlatformDefinition.GetByCode(this.DataLogEntity.Platform);
                    if (platformDefinition != null)
                    {
                        // Names are sorted alphabetically. An offset with no matching definition
                        // gives null, which string.Join renders as an empty item.
                        var parameterNames = parameters.Select(ofs => platformDefinition.PIDDefinitions?.SingleOrDefault(p => p.Offset == ofs)?.Name).OrderBy(n => n).ToArray();
                        this.parameterNames = string.Join(", ", parameterNames);
                    }
                    else
                    {
                        // Without a known platform only a count is shown; offsets 3, 3 and 7 give
                        // "2 parameters".
                        this.parameterNames = parameters.Count().ToString() + " parameters";
                    }
                }

                return this.parameterNames;
            }
        }

        private void FillValues()
        {
            this.Name = this.DataLogEntity.Name;
            this.Description = this.DataLogEntity.Description;
        }

        private System.Windows.Input.ICommand loadCommand;

        public System.Windows.Input.ICommand LoadCommand
        {
            get
            {
                if (this.loadCommand == null)
                {
                    // The command is created once and reused on later reads.
                    this.loadCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(() => this.Load());
                }

                return this.loadCommand;
            }
        }

        private void Load()
        {
            // Reading BaseDataLog here triggers the database load the first time.
            this.MessengerInstance.Send(new BaseDataLogMessage(this.BaseDataLog));
        }

        /// <summary>
        /// Nothing is saved here, because the fields already buffer edits apart from the entity.
        /// </summary>
        public void BeginEdit()
        {
        }

        public void CancelEdit()
        {
            this.FillValues();
        }

        public void EndEdit()
        {
            using (LocalDataContext context = new LocalDataContext())
            {
                // Attaching before the assignments lets the context record the changes as
                // modifications, so SaveChanges updates the existing row.
                context.DataLogs.Attach(this.DataLogEntity);
                this.DataLogEntity.Name = this.Name;
                this.DataLogEntity.Description = this.Description;
                context.SaveChanges();
            }
        }
    }
}
