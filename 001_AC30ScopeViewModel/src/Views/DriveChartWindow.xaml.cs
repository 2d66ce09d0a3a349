using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// The drive chart: captures parameters of one drive and browses its parameters.
    /// </summary>
    public partial class DriveChartWindow : Window
    {
        public DriveChartWindow()
        {
            InitializeComponent();
        }
    }
}
