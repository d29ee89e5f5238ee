using System.Windows;
using System.Windows.Media;

namespace MidaRo.Charts
{
	/// <summary>
	/// Stores a scrollable container visual
	/// </summary>
	public class ScrollableContainerVisual : ContainerVisual
	{
		/// <summary>
		/// Initializes a new instance of the ScrollableContainerVisual class.
		/// </summary>
		public ScrollableContainerVisual()
		{
			// We want to be able to scroll this visual
			this.Transform = new TranslateTransform();
		}

		#region Public Properties
		/// <summary>
		/// Gets the translate transform of this container visual.
		/// </summary>
		public TranslateTransform TranslateTransform => (TranslateTransform)Transform;
        #endregion
    }
}
