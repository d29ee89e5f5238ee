/*
 * Edits the name and description of a recorded data log, then either writes them back to the local
 * database or deletes the log. Each operation opens its own short-lived LocalDataContext around
 * the entity passed to the constructor, so no context is held between calls. Saving is gated by
 * the base form's IsValid, and Name is the only required column.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using MidaRo.Business.Data.LocalData;

namespace MidaRo.FrontEnd.ViewModel
{
    class SaveLogViewModel : FormViewModelBase
    {
        private string name;
        private string description;
        private DateTime recordedOn;
        private DataLog dataLogEntity;
        private System.Windows.Input.ICommand saveCommand;
        private System.Windows.Input.ICommand discardCommand;

        public SaveLogViewModel(DataLog dataLogEntity)
        {
            this.dataLogEntity = dataLogEntity;
            // The form starts with what the dashboard named the log and when it was recorded.
            this.name = dataLogEntity.Name;
            this.description = dataLogEntity.Description;
            this.recordedOn = dataLogEntity.CreatedOn;
        }

        protected override IEnumerable<string> RequiredColumns
        {
            get
            {
                return new string[] { nameof(this.Name) };
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // Name alone raises change notification; Description and RecordedOn change
                // silently.
                this.Set(ref this.name, value, nameof(this.Name));
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        public DateTime RecordedOn
        {
            get
            {
                return this.recordedOn;
            }
            set
            {
                this.recordedOn = value;
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                    this.saveCommand = new RelayCommand(this.Save, () => this.IsValid);
                return this.saveCommand;
            }
        }

        public void Save()
        {
            // Direct callers skip the command's can-execute check, so the method checks validity
            // itself.
            if (!this.IsValid)
                throw new InvalidOperationException();

            using (var context = new LocalDataContext())
            {
                // Attach starts tracking the entity as unchanged. The assignments come after it so
                // change detection marks them modified and SaveChanges writes them. RecordedOn is
                // not written back.
                context.DataLogs.Attach(this.dataLogEntity);
                this.dataLogEntity.Name = this.Name;
                this.dataLogEntity.Description = this.Description;
                context.SaveChanges();
            }
        }

        public System.Windows.Input.ICommand DiscardCommand
        {
            get
            {
                if (this.discardCommand == null)
                    this.discardCommand = new RelayCommand(this.Discard);
                return this.discardCommand;
            }
        }

        private void Discard()
        {
            using (var context = new LocalDataContext())
            {
                // Remove on an entity this context isn't tracking yet attaches it as deleted, so
                // SaveChanges deletes the log's row.
                context.DataLogs.Remove(this.dataLogEntity);
                context.SaveChanges();
            }
        }
    }
}
