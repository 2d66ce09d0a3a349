using System;
using System.Linq;
using System.Windows;
using AC30Scope.ViewModel;
using AC30Scope.Views;
using ProjectArchiveSvc;

namespace AC30Scope
{
    /// <summary>
    /// Starts the AC30 Scope with the program's factory, which it hands to the view models as their
    /// provider. Without switches the scope window opens and offers the first scope; /viewer opens
    /// the trace viewer, /chart the drive chart. On exit the view model and the factory are
    /// disposed.
    /// </summary>
    public partial class App : Application, IProjectArchiveSvcFactoryProvider
    {
        readonly FactoryClass.ProjectArchiveSvcFactory factory = new FactoryClass.ProjectArchiveSvcFactory();
        IDisposable viewModel;

        public IProjectArchiveSvcFactory ProjectArchiveSvcFactory
        {
            get { return factory; }
        }

        /// <summary>
        /// Each window is shown before any dialog, so that closing the dialog does not end the
        /// program as its last window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            IWpfPrintAndExportService printService = new WpfPrintAndExportService();

            if (e.Args.Contains("/viewer", StringComparer.OrdinalIgnoreCase))
            {
                DriveScopeViewerVM viewerVM = new DriveScopeViewerVM(this, printService);
                viewModel = viewerVM;
                new DriveScopeViewerWindow() { DataContext = viewerVM }.Show();
            }
            else if (e.Args.Contains("/chart", StringComparer.OrdinalIgnoreCase))
            {
                DriveChartVM chartVM = new DriveChartVM(this);
                viewModel = chartVM;
                DriveChartWindow chartWindow = new DriveChartWindow() { DataContext = chartVM };
                chartWindow.Show();
                chartVM.SelectedDrive = SelectDrive(chartWindow);
                // The chart works on one drive: without one there is nothing to show.
                if (chartVM.SelectedDrive == null)
                {
                    chartWindow.Close();
                }
            }
            else
            {
                DriveScopeCollectionVM scopeVM = new DriveScopeCollectionVM(this, printService);
                viewModel = scopeVM;
                new DriveScopeWindow() { DataContext = scopeVM }.Show();
                // Closes the window through RequestClose when no scope was added.
                scopeVM.ShowAddScope();
            }
        }

        /// <summary>
        /// The drive that the user picks in the drive scan dialog, or null.
        /// </summary>
        ISimpleDriveInfo1 SelectDrive(Window owner)
        {
            ISimpleDriveInfo1 drive = null;
            DriveScanVM driveScanVM = new DriveScanVM(this);
            driveScanVM.OnAddDriveScope += (sender, e) => drive = driveScanVM.SelectedDrive as ISimpleDriveInfo1;
            new DriveScanCW() { DataContext = driveScanVM, Owner = owner }.ShowDialog();
            driveScanVM.Dispose();
            return drive;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
            factory.Dispose();
            base.OnExit(e);
        }
    }
}
