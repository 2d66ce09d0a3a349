using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// The scope window: the drive scopes, their capture and their chart. It closes itself when its
    /// view model asks to, once no scope is left.
    /// </summary>
    public partial class DriveScopeWindow : Window
    {
        public DriveScopeWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => DriveScanCW.CloseOnRequest(this, e.NewValue);
        }
    }
}
