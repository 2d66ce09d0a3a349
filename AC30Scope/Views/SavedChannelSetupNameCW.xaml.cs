using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// Asks for the name a channel setup is saved under, offering a default name.
    /// </summary>
    public partial class SavedChannelSetupNameCW : Window
    {
        public SavedChannelSetupNameCW(string defaultName)
        {
            InitializeComponent();
            channelSetupName.Text = defaultName;
        }

        public string ChannelSetupName
        {
            get { return channelSetupName.Text; }
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
