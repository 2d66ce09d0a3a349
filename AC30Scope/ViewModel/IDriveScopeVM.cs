namespace AC30Scope.ViewModel
{
    /// <summary>
    /// A view model shown in a scope chart window: the live scope (DriveScopeCollectionVM) or the
    /// trace viewer (DriveScopeViewerVM). Its window closes itself on RequestClose.
    /// </summary>
    interface IDriveScopeVM : IRequestCloseViewModel
    {
    }
}
