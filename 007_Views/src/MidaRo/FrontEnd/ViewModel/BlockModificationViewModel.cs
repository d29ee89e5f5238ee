using GalaSoft.MvvmLight;
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class BlockModificationViewModel : ViewModelBase
    {
        public BlockModificationViewModel(BlockModification blockModification, bool selected)
        {
            BlockModification = blockModification;
            IsSelected = selected;
        }

        /// <summary>
        /// An available modification with the profile's active one of the same description (null
        /// when it is not active); the flag is not read.
        /// </summary>
        public BlockModificationViewModel((BlockModification available, BlockModification active, bool flag) modification)
            : this(modification.active ?? modification.available, modification.active != null)
        {
        }

        public BlockModification BlockModification { get; private set; }

        /// <summary>
        /// Title and Description read through to the wrapped modification, so it must not be null.
        /// </summary>
        public bool IsSelected { get; set; }

        public string Title
        {
            get => BlockModification.Title;
        }
        public string Description
        {
            get => BlockModification.Description;
        }
    }
}
