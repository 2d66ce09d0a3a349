using System.Windows;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// A view model whose window closes itself when the view model raises RequestClose.
    /// </summary>
    interface IRequestCloseViewModel
    {
        event RoutedEventHandler RequestClose;
    }
}
