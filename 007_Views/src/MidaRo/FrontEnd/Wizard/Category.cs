/*
 * Wizard category model that holds a name and active and completed flags. The setters call
 * RaisePropertyChanged without comparing against the old value, so assigning the same value still
 * sends a notification.
 */
namespace MidaRo.FrontEnd.Wizard
{
    class Category : NotifyPropertyChangedBase
    {
        private string name;
        private bool isActive;
        private bool isCompleted;

        public string Name 
        { 
            get { return this.name; } 
            set { this.name = value; this.RaisePropertyChanged(); } 
        }

        public bool IsActive
        { 
            get { return this.isActive; } 
            set { this.isActive = value; this.RaisePropertyChanged(); }
        }

        public bool IsCompleted
        { 
            get { return this.isCompleted; }
            set { this.isCompleted = value; this.RaisePropertyChanged(); } 
        }
    }
}
