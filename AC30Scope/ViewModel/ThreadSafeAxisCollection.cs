using System;
using System.Collections.Specialized;
using System.Threading;
using SciChart.Charting.Visuals.Axes;

namespace AC30Scope.ViewModel
{
    /// <summary>
    /// The Y axes of a chart that shows several drive scopes: AddCollection adds the axes of one
    /// scope and keeps following that scope's collection as its channels come and go, until
    /// RemoveCollection takes them out again. Like ThreadSafeObservableCollection, every change runs
    /// on the synchronization context of the thread that created it, so the chart gets its events on
    /// the UI thread whichever thread changed the channels.
    /// </summary>
    class ThreadSafeAxisCollection : AxisCollection
    {
        readonly SynchronizationContext context = SynchronizationContext.Current;

        public void AddCollection(AxisCollection axes)
        {
            foreach (IAxis axis in axes)
            {
                Add(axis);
            }
            axes.CollectionChanged += Axes_CollectionChanged;
        }

        public void RemoveCollection(AxisCollection axes)
        {
            axes.CollectionChanged -= Axes_CollectionChanged;
            foreach (IAxis axis in axes)
            {
                Remove(axis);
            }
        }

        void Axes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IAxis axis in e.OldItems)
                {
                    Remove(axis);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IAxis axis in e.NewItems)
                {
                    Add(axis);
                }
            }
        }

        protected override void InsertItem(int index, IAxis item)
        {
            Run(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Run(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, IAxis item)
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

        void Run(Action change)
        {
            if (context == null || context == SynchronizationContext.Current)
                change();
            else
                context.Send(state => change(), null);
        }
    }
}
