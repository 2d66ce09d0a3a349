using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// The trace viewer: a saved scope trace on a chart. It closes itself when its view model asks
    /// to.
    /// </summary>
    public partial class DriveScopeViewerWindow : Window
    {
        public DriveScopeViewerWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => DriveScanCW.CloseOnRequest(this, e.NewValue);
        }
    }
}
