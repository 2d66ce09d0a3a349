using System;
using System.Windows;
using ProjectArchiveSvc;

namespace AC30Scope.Views
{
    /// <summary>
    /// Edits a drive scope's trigger and sampling settings; the lists of the enumerated settings
    /// hold all their values.
    /// </summary>
    public partial class EditTriggerCW : Window
    {
        public EditTriggerCW()
        {
            InitializeComponent();
            triggerMode.ItemsSource = Enum.GetValues(typeof(TriggerModeEnum));
            triggerDirection.ItemsSource = Enum.GetValues(typeof(TriggerDirectionEnum));
            timeTick.ItemsSource = Enum.GetValues(typeof(TimeTickEnum));
        }
    }
}
