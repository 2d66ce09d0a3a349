using System.Windows;
using AC30Scope.ViewModel;

namespace AC30Scope.Views
{
    /// <summary>
    /// Finds the drives on the network and adds the selected one as a scope. It closes itself when
    /// its view model asks to.
    /// </summary>
    public partial class DriveScanCW : Window
    {
        public DriveScanCW()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => CloseOnRequest(this, e.NewValue);
        }

        /// <summary>
        /// Closes the window when its view model raises RequestClose. Used by every window whose
        /// view model has one.
        /// </summary>
        internal static void CloseOnRequest(Window window, object viewModel)
        {
            IRequestCloseViewModel requestCloseViewModel = viewModel as IRequestCloseViewModel;
            if (requestCloseViewModel != null)
            {
                requestCloseViewModel.RequestClose += (sender, e) => window.Close();
            }
        }
    }
}
