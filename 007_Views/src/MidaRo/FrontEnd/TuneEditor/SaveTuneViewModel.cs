/*
 * Holds the name, description and version entered when saving a tune, and reports Name as the only
 * required column to the base class.
 */
using System;
using System.Collections.Generic;
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.TuneEditor
{
    class SaveTuneViewModel : BaseViewModel
    {
        protected override IEnumerable<string> RequiredColumns
        {
            // A new array is built on every read, and Name is its only entry.
            get { return new String[] { "Name" }; }
        }

        private string name;
        public string Name
        {
            get { return name; }
            // Setters only assign, so no change notification is raised.
            set { this.name = value; }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set { this.description = value; }
        }

        private decimal version;
        public decimal Version
        {
            get { return version; }
            set { this.version = value; }
        }
    }
}
