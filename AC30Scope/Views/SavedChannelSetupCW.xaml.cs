using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Lists the saved channel setups: OK applies the selected one, Delete removes it.
    /// </summary>
    public partial class SavedChannelSetupCW : Window
    {
        public SavedChannelSetupCW()
        {
            InitializeComponent();
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
