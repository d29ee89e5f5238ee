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
        
        private void OnTuneCustomizerClick(object sender, System.Windows.RoutedEventArgs e) {
            DialogService.GetInstance().ShowTuneCustomizer(null);
            MidaRo.Business.Common.UserSettings.Current.OnPropertyChanged(string.Empty);
            MidaRo.Business.Common.UserSettings.Current.SaveSettings(false);
        }
        
        public void AddHandler(System.EventHandler<ActionEventArgs> handler) {
            System.EventHandler<ActionEventArgs> eventHandler;
            eventHandler = this.actionRequested;
            System.EventHandler<ActionEventArgs> eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler<ActionEventArgs> eventHandler3;
                eventHandler3 = ((System.EventHandler<ActionEventArgs>)(System.Delegate.Combine(eventHandler2, handler)));
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.actionRequested, eventHandler3, eventHandler2);
            }
            while ((eventHandler != eventHandler2));
        }
        
        public void RemoveHandler(System.EventHandler<ActionEventArgs> handler) {
            System.EventHandler<ActionEventArgs> eventHandler;
            eventHandler = this.actionRequested;
            System.EventHandler<ActionEventArgs> eventHandler2;
            do {
                eventHandler2 = eventHandler;
                System.EventHandler<ActionEventArgs> eventHandler3;
                eventHandler3 = ((System.EventHandler<ActionEventArgs>)(System.Delegate.Remove(eventHandler2, handler)));
                eventHandler = System.Threading.Interlocked.CompareExchange(ref this.actionRequested, eventHandler3, eventHandler2);
            }
            while ((eventHandler != eventHandler2));
        }
        
        void ISubscribable.AddHandler(System.EventHandler<ActionEventArgs> handler) {
            this.AddHandler(handler);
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
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this.contentLoaded = true;
        }
    }
}
