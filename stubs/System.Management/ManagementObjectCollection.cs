// Stand-in for WMI's System.Management (Mono does not implement it): holds only what the AC30
// Scope calls.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The rows a query found.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows)
        {
            this.rows = rows;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(rows);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas System.Management's collection releases the
        /// WMI objects behind it.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Walks the rows in order.
        /// </summary>
        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> rows;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> rows)
            {
                this.rows = rows;
            }

            public ManagementBaseObject Current
            {
                get { return rows[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < rows.Count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
