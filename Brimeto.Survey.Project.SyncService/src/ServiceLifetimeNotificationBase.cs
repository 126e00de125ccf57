using System;
using System.Diagnostics;

namespace Brimeto.Survey.Project.SyncService
{
    /// <summary>
    ///     Helper class to track the lifecycles of service instances.
    /// </summary>
    public abstract class ServiceLifetimeNotificationBase
        : IDisposable
    {
        private Guid m_LoggingInstanceId;

        #region Public Properties

        /// <summary>
        ///     The logging instance id of this service instance.
        /// </summary>
        public Guid LoggingInstanceId
        {
            get { return m_LoggingInstanceId; }
        }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of this type.
        /// </summary>
        protected ServiceLifetimeNotificationBase()
        {
            // The logging id is assigned before the monitor is notified, so the monitor sees the
            // same LoggingInstanceId at instantiation and at disposal.
            m_LoggingInstanceId = Guid.NewGuid();
            ServiceLifetimeMonitor.ServiceInstantiated(this);
        }
        #endregion Constructors

        #region Implementation of IDisposable

        /// <summary>
        ///     Dispose of this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Skips any finalizer a subclass declares, since cleanup has already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Perform any finalization in the sub-class.
        /// </summary>
        /// <param name="disposing">False during finalization, true otherwise.</param>
        protected virtual void Dispose(Boolean disposing)
        {
            // Only an explicit Dispose reports to the monitor. An instance left to finalization is
            // never reported as disposed.
            if (disposing)
                ServiceLifetimeMonitor.ServiceDisposed(this);
        }
        #endregion Implementation of IDisposable
        private static readonly TraceSwitch SyncServiceUsageSwitch =
            new TraceSwitch("SyncServiceUsage", "Log the lifetime of service instances.");
    }
}
