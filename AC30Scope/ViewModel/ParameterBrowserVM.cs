using System.Collections.Generic;
using System.ComponentModel;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// Lists a drive's parameters for the parameter browser and keeps the one the user picks.
    /// </summary>
    class ParameterBrowserVM : INotifyPropertyChanged
    {
        readonly List<object> parameterList;
        object selectedParameter;

        public ParameterBrowserVM(List<object> parameterList)
        {
            this.parameterList = parameterList;
        }

        public List<object> ParameterList
        {
            get
            {
                return parameterList;
            }
        }

        /// <summary>
        /// Null until the user picks a parameter.
        /// </summary>
        public object SelectedParameter
        {
            get
            {
                return selectedParameter;
            }
            set
            {
                selectedParameter = value;
                OnPropertyChanged("SelectedParameter");
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
