/*
 * Shows a table's name and description, and lets the user copy the description or translate it
 * into a chosen language. The constructor starts loading the supported languages asynchronously,
 * wrapped in an ObservableTask, and that load restores the saved language. Choosing a language
 * saves it to UserSettings and broadcasts a LanguageChangedMessage. Every registered instance
 * receives that message, so all open information views follow one language. Translate always works
 * from the table's original description: English restores it, and other languages go through the
 * translation service.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MidaRo.Business.Common;
using MidaRo.Business.Data.ECU;
using MidaRo.Business.Translation;
using MidaRo.FrontEnd.Common;

namespace MidaRo.FrontEnd.TuneEditor
{
    internal class TableInformationViewModel : BaseViewModel
    {
        private TableBase table;
        private IUIContext uiContext;
        private string tableDescription;
        /// <summary>
        /// Wraps the language load started in the constructor, so the view can bind to it while it
        /// completes.
        /// </summary>
        private ObservableTask<IEnumerable<LanguageInfo>> supportedLanguages;
        private LanguageInfo selectedLanguage;
        /// <summary>
        /// True while TableDescription holds translated text rather than the original.
        /// </summary>
        private bool wasTranslated;
        private System.Windows.Input.ICommand copyDescriptionCommand;
        private System.Windows.Input.ICommand translateCommand;

        public TableInformationViewModel(TableBase table, IUIContext uiContext)
        {
            this.table = table;
            this.uiContext = uiContext;
            // Starts with the untranslated text. OriginalTableDescription keeps reading from
            // table, so a translation never replaces the source.
            this.TableDescription = table.Description;
            this.SupportedLanguages = new ObservableTask<IEnumerable<LanguageInfo>>(this.GetSupportedLanguages());
            // Registers this instance as a recipient. The message sent by any instance's
            // SelectedLanguage setter, including this one's, reaches
            // HandleTranslationLanguageChanged.
            Messenger.Default.Register<LanguageChangedMessage>(this, this.HandleTranslationLanguageChanged);
        }

        public string TableName
        {
            get
            {
                return table.Name;
            }
        }

        public string TableDescription
        {
            get
            {
                return this.tableDescription;
            }

            private set
            {
                this.tableDescription = value;
                OnPropertyChanged(nameof(this.TableDescription));
            }
        }

        public string OriginalTableDescription
        {
            get
            {
                return this.table.Description;
            }
        }

        public ObservableTask<IEnumerable<LanguageInfo>> SupportedLanguages
        {
            get
            {
                return this.supportedLanguages;
            }

            private set
            {
                this.supportedLanguages = value;
            }
        }

        public LanguageInfo SelectedLanguage
        {
            get
            {
                return this.selectedLanguage;
            }

            set
            {
                // A null selection is stored and shown but not saved or broadcast, so the stored
                // setting and other views keep the last real choice.
                this.selectedLanguage = value;
                if (selectedLanguage != null)
                {
                    UserSettings.Current.TranslationLanguage = selectedLanguage.Code;
                    Messenger.Default.Send(new LanguageChangedMessage { SelectedLanguage = selectedLanguage });
                }
                OnPropertyChanged(nameof(this.SelectedLanguage));
            }
        }

        public bool WasTranslated
        {
            get
            {
                return this.wasTranslated;
            }

            set
            {
                this.wasTranslated = value;
                OnPropertyChanged(nameof(this.WasTranslated));
            }
        }

        private async Task<IEnumerable<LanguageInfo>> GetSupportedLanguages()
        {
            // If the service call fails, the exception ends up in the returned task before any
            // selection is set. If two languages share the saved code, SingleOrDefault throws and
            // the load fails the same way.
            var result = await ServiceLocator.Current.GetInstance<ITranslationService>().GetSupportedLanguages();
            // Sets the field directly, so loading does not re-save or broadcast the stored choice.
            // It is null when no language has the saved code. The view and Translate's state are
            // then told of it.
            this.selectedLanguage = result.SingleOrDefault(item => item.Code == UserSettings.Current.TranslationLanguage);
            OnPropertyChanged(nameof(this.SelectedLanguage));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            return result;
        }

        private void HandleTranslationLanguageChanged(LanguageChangedMessage message)
        {
            // Uses the field rather than the setter. Handling the broadcast therefore neither
            // re-saves the setting nor sends another message, which would bounce between
            // instances.
            this.selectedLanguage = message.SelectedLanguage;
            OnPropertyChanged(nameof(this.SelectedLanguage));
        }

        public System.Windows.Input.ICommand CopyDescriptionCommand
        {
            get
            {
                if (this.copyDescriptionCommand == null)
                {
                    // Created once on first read, so the view binds to the same command instance
                    // each time.
                    this.copyDescriptionCommand = new ActionCommand((object param) => this.CopyDescription());
                }

                return this.copyDescriptionCommand;
            }
        }

        protected virtual void CopyDescription()
        {
            // Copies the text currently shown, which is the translation when WasTranslated is
            // true. Clipboard.SetText throws if the description is null.
            System.Windows.Clipboard.SetText(this.TableDescription);
        }

        public System.Windows.Input.ICommand TranslateCommand
        {
            get
            {
                if (this.translateCommand == null)
                {
                    // The token passed by AsyncLoader is ignored. CanTranslate enables the command
                    // only once a language is selected.
                    this.translateCommand = new AsyncLoader<string>((token) => this.Translate(), () => this.CanTranslate());
                }

                return this.translateCommand;
            }
        }

        private async Task<string> Translate()
        {
            // Guards against a call with no language selected: the user sees an error and the
            // shown text is returned unchanged.
            if (this.SelectedLanguage == null)
            {
                uiContext.ShowErrorMessage(Properties.Resources.TUNE_EDITOR_TABLE_INFORMATION_VIEW_TRANSLATION_NO_LANGUAGE);
                return TableDescription;
            }

            // English is treated as the source language, so selecting it restores the original
            // text without calling the service.
            if (this.SelectedLanguage.Code == LanguageInfo.EnglishCode)
            {
                this.TableDescription = this.OriginalTableDescription;
                this.WasTranslated = false;
            }
            else
            {
                ITranslationService translationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITranslationService>();
                try
                {
                    // Translates the original rather than the shown text, so switching from one
                    // language to another never chains translations. One input text gives one
                    // result, and the first is taken.
                    var translated = await translationService.Translate(new string[] { this.OriginalTableDescription }, this.SelectedLanguage.Code);
                    this.TableDescription = translated.First();
                    WasTranslated = true;
                }
                catch (Exception ex)
                {
                    // Wraps any failure, including an empty result from First, in an exception
                    // carrying the localised error text. TableDescription and WasTranslated stay
                    // as they were.
                    throw new Exception(Properties.Resources.TUNE_EDITOR_TABLE_INFORMATION_VIEW_TRANSLATION_ERROR, ex);
                }
            }
            // Returns the text now shown as the AsyncLoader's result.
            return TableDescription;
        }

        private bool CanTranslate()
        {
            // Mirrors the null check at the start of Translate.
            return SelectedLanguage != null;
        }
    }
}
