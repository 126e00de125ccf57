using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace Brimeto.Survey.Project.SyncService {
    /// <summary>
    /// Static class to manage monitoring the activity of service instances.
    /// </summary>
    public static class ServiceLifetimeMonitor {
        private static TraceSwitch SessionReferenceCountingSwitch
            = new TraceSwitch("SessionReferenceCounting", "Log session reference counting");

        // Synchronization object for ensuring atomic updates of instance count and other variables.
        private static object m_SyncLock = new object();

        /// <summary>
        /// Instances are kept by reference so the count of live services tracks exact objects, not
        /// equal ones.
        /// </summary>
        private static List<IDisposable> m_ActiveServiceInstances = new List<IDisposable>();

        private static EventHandler m_ServicesStarted;
        /// <summary>
        /// Anyone who is interested in learning about when the services have gone from 0 active instances to 1 will
        /// register here. This will only be called once for every time the number of active instances goes from zero
        /// to one.
        /// </summary>
        public static event EventHandler ServicesStarted {
            // Subscription changes take the same lock as the count updates, so a handler cannot be
            // added while an event is being raised.
            add { lock (m_SyncLock) { m_ServicesStarted += value; } }
            remove { lock (m_SyncLock) { m_ServicesStarted -= value; } }
        }

        private static EventHandler m_ServicesStopped;
        /// <summary>
        /// Anyone who is interested in learning about when the service instances have gone from 1 active instance to
        /// zero will register here. This will only be called once for every time the number of active instances goes
        /// from one or more actives to zero.
        /// </summary>
        public static event EventHandler AllServicesStopped {
            add { lock (m_SyncLock) { m_ServicesStopped += value; } }
            remove { lock (m_SyncLock) { m_ServicesStopped -= value; } }
        }

        /// <summary>
        /// Called at the beginning of an instantiated (constructed or reactivated) service instance.
        /// </summary>
        /// <param name="instance">This is the service instance that was instantiated.</param>
        internal static void ServiceInstantiated(IDisposable instance) {
            // The lock spans the add and the raise, so two instances arriving together fire
            // ServicesStarted only once, for the 0 to 1 step.
            lock (m_SyncLock) {
                if (instance == null) { throw new ArgumentNullException("instance"); }
                m_ActiveServiceInstances.Add(instance);
                // Handlers run inside the lock; a handler that calls back into this class on
                // another thread will deadlock.
                if (m_ActiveServiceInstances.Count == 1) { RaiseServicesStarted(); }
            }
        }


        /// <summary>
        /// Called at the end of an instantiated (constructed or reactivated) service instance.
        /// </summary>
        /// <param name="instance">This is the service instance that was disposed.</param>
        internal static void ServiceDisposed(IDisposable instance) {
            lock (m_SyncLock) {
                if (instance == null) { throw new ArgumentNullException("instance"); }
                // Count is taken before removal, so after removing one of 1 instances it is 1 and
                // the new count is 0, which raises the stopped event.
                int count = m_ActiveServiceInstances.Count;
                for (int i = 0; i < count; i++) {
                    // An instance that was never registered, or was already removed, matches
                    // nothing and is ignored without raising any event.
                    if (Object.ReferenceEquals(instance, m_ActiveServiceInstances[i])) {
                        m_ActiveServiceInstances.RemoveAt(i);
                        if (count > 0 && m_ActiveServiceInstances.Count == 0) { RaiseServicesStopped(); }
                        // Only the first matching entry is removed, so an instance added twice
                        // needs two disposals.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers get a null sender because the events are static.
        /// </summary>
        private static void RaiseServicesStarted() { if (m_ServicesStarted != null) { m_ServicesStarted(null, new EventArgs()); } }
        private static void RaiseServicesStopped() { if (m_ServicesStopped != null) { m_ServicesStopped(null, new EventArgs()); } }
    }
}
