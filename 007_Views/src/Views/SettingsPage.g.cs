using System.Linq;

namespace Views {
    /// <summary>
    /// SettingsPage
    /// </summary>
    public sealed class SettingsPage : System.Windows.Controls.Page, System.Windows.Markup.IComponentConnector, ISubscribable {
        private System.EventHandler<ActionEventArgs> actionRequested;
        
        private bool contentLoaded;
        
        public SettingsPage() {
            this.InitializeComponent();
            if ((this.actionRequested != null)) {
                this.actionRequested = null;
            }
        }
        
        private void OnTuneCustomizerClick(object c, System.Windows.RoutedEventArgs e) {
            DialogService.GetInstance().ShowTuneCustomizer(null);
            MidaRo.Business.Common.UserSettings.Current.OnPropertyChanged(string.Empty);
            MidaRo.Business.Common.UserSettings.Current.SaveSettings(false);
        }
        
        public void AddHandler(System.EventHandler<ActionEventArgs> c) {
            System.EventHandler<ActionEventArgs> eventHandler;
            eventHandler = this.actionRequested;
            System.EventHandler<ActionEventArgs> eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler<ActionEventArgs> eventHandler3;
                eventHandler3 = ((System.EventHandler<ActionEventArgs>)(System.Delegate.Combine(eventHandler2, c)));
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.actionRequested, eventHandler3, eventHandler2);
            }
            while ((eventHandler != eventHandler2));
        }
        
        public void RemoveHandler(System.EventHandler<ActionEventArgs> c) {
            System.EventHandler<ActionEventArgs> eventHandler;
            eventHandler = this.actionRequested;
            System.EventHandler<ActionEventArgs> eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler<ActionEventArgs> eventHandler3;
                eventHandler3 = ((System.EventHandler<ActionEventArgs>)(System.Delegate.Remove(eventHandler2, c)));
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.actionRequested, eventHandler3, eventHandler2);
            }
            while ((eventHandler != eventHandler2));
        }
        
        void ISubscribable.AddHandler(System.EventHandler<ActionEventArgs> c) {
            this.AddHandler(c);
        }
        
        bool ISubscribable.HasHandlers() {
            return this.CanLeave();
        }
        
        public bool CanLeave() {
            return ((MidaRo.Business.Vehicles.VehicleManager.Instance.CurrentVehicle.GetTuneCustomizerProfile().GetAllDisabledDTCs().Any() == false) 
                        || DialogService.GetInstance().AskForConfirmation(ResourceStrings.ale(-1919772416)));
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ale(-1919772232), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type c, string e) {
            return System.Delegate.CreateDelegate(c, this, e);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int c, object e) {
            this.contentLoaded = true;
        }
    }
}
