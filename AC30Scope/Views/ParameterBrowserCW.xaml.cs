using System.ComponentModel;
using System.Windows;
using AC30Scope.ViewModel;

namespace AC30Scope.Views
{
    /// <summary>
    /// Lists a drive's parameters; the one selected when OK closes the window is the choice.
    /// </summary>
    public partial class ParameterBrowserCW : Window
    {
        public ParameterBrowserCW()
        {
            InitializeComponent();
        }

        void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// The caller reads the selection, not DialogResult, so closing any other way than OK
        /// clears it.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (DialogResult != true)
            {
                ((ParameterBrowserVM)DataContext).SelectedParameter = null;
            }
            base.OnClosing(e);
        }
    }
}
