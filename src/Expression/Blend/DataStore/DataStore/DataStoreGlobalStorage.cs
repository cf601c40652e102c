/*
 * Keeps one process-wide registry of data stores, held by weak reference, so that a single
 * property-change call reaches every store still alive. It also tells callers whether assignment
 * is allowed during loading.
 */
using System;
using System.Collections.Generic;

namespace Expression.Blend.DataStore.DataStore
{
    public class DataStoreGlobalStorage
    {
        public static DataStoreGlobalStorage Singleton;

        /// <summary>
        /// Weak references let registered stores be collected. Entries are never removed here, so
        /// dead ones are skipped on each pass.
        /// </summary>
        private List<WeakReference> registrar;

        public bool Loading { get; set; }

        public DataStoreGlobalStorage()
        {
            this.registrar = new List<WeakReference>();
        }

        /// <summary>
        /// The static constructor guarantees Singleton exists before any member is first used.
        /// </summary>
        static DataStoreGlobalStorage()
        {
            Singleton = new DataStoreGlobalStorage();
        }

        public void Register(DataStore dataStore)
        {
            this.registrar.Add(new WeakReference(dataStore));
        }

        public void OnPropertyChanged(string property)
        {
            foreach (WeakReference reference in this.registrar)
            {
                if (!reference.IsAlive)
                    continue;

                // The store can still be collected after the check above, leaving Target null.
                DataStore d = (DataStore)reference.Target;
                d?.FirePropertyChanged(property);
            }
        }

        /// <summary>
        /// Returns false only while Loading is set and at least one store is registered. For
        /// example, Loading with 0 stores gives true.
        /// </summary>
        public bool AssignementAllowed
        {
            get
            {
                if (this.Loading)
                {
                    if (this.registrar.Count > 0)
                        return false;
                }
                return true;
            }
        }
    }
}
