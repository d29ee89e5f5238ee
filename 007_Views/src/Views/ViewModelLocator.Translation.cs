namespace Views
{
    internal sealed partial class ViewModelLocator
    {
        /// <summary>
        /// The table information panel takes the translation service from the locator; it is
        /// registered before the locator's first instance registers the rest.
        /// </summary>
        static ViewModelLocator()
        {
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<MidaRo.Business.Translation.ITranslationService, MidaRo.Business.Translation.TranslationService>();
        }
    }
}
