using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace ProjectArchiveSvc
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: every change runs on the
    /// synchronization context of the thread that created it (the UI thread in the program), so
    /// WPF bindings get its events there. Without a context changes run where they are made.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected override void InsertItem(int index, T item)
        {
            Run(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Run(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            Run(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Run(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Run(() => base.ClearItems());
        }

        private void Run(Action change)
        {
            if (context == null || context == SynchronizationContext.Current)
                change();
            else
                context.Send(state => change(), null);
        }
    }
}
