using System.ComponentModel;
using System.Windows;

namespace AC30Scope.Views
{
    /// <summary>
    /// The drive chart: captures parameters of one drive and browses its parameters. Its chart
    /// zooms to the extents of its data whenever the view model sets ZoomLevel.
    /// </summary>
    public partial class DriveChartWindow : Window
    {
        public DriveChartWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                INotifyPropertyChanged viewModel = e.NewValue as INotifyPropertyChanged;
                if (viewModel != null)
                {
                    viewModel.PropertyChanged += (s, args) =>
                    {
                        if (args.PropertyName == "ZoomLevel")
                        {
                            chart.ZoomExtents();
                        }
                    };
                }
            };
        }
    }
}
