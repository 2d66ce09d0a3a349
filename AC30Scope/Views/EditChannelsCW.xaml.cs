using System.Windows;
using System.Xml;
using AC30Scope.ViewModel;

namespace AC30Scope.Views
{
    /// <summary>
    /// Edits a drive scope's channels: their count, and for the selected channel its zoom and the
    /// parameter it shows.
    /// </summary>
    public partial class EditChannelsCW : Window
    {
        public EditChannelsCW()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A tree's selection can't be bound, so a parameter picked in the drive's menus is handed to
        /// SelectedParameterTag here; a menu has no parameter number and is skipped.
        /// </summary>
        void DriveMenus_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            XmlElement node = e.NewValue as XmlElement;
            if (node != null && node.HasAttribute("pno"))
            {
                ((DriveScopeVM)DataContext).SelectedParameterTag = node.GetAttribute("pno");
            }
        }
    }
}
