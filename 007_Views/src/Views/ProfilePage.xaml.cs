using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Page showing the profile.
    /// </summary>
    public sealed partial class ProfilePage : Page
    {
        public ProfilePage()
        {
            // Loads the page content; the page element is named root.
            InitializeComponent();
        }
    }
}
