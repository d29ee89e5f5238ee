using System;
using MidaRo.Business.Data.LocalData;
using MidaRo.FrontEnd.TuneEditor;

namespace Views
{
    // The tune editor as the dependency-injection container creates it (the "library window" of
    // DialogService): the caller sets the tune to edit, or the platform and model of a new tune,
    // then shows it; the view model is made when the window is shown.
    public sealed partial class TuneEditorWindow
    {
        public TuneEditorWindow()
        {
            InitializeComponent();
        }

        /// <summary>The local tune to edit.</summary>
        public LocalTune SelectedTune { get; set; }

        /// <summary>The platform code of a new tune.</summary>
        public string PlatformCode { get; set; }

        /// <summary>The model code of a new tune.</summary>
        public string ModelCode { get; set; }

        public bool AutoMode { get; set; }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (DataContext != null)
                return;
            if (SelectedTune != null)
                Initialize(new TuneEditorViewModel(SelectedTune, DialogService.GetInstance()));
            else
                Initialize(new TuneEditorViewModel(PlatformCode, ModelCode, DialogService.GetInstance()));
        }
    }
}
