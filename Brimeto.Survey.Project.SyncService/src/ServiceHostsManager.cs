using System;
using System.ServiceModel;

namespace Brimeto.Survey.Project.SyncService {
    /// <summary>
    /// Manage opening and closing of service hosts.
    /// </summary>
    public static class ServiceHostsManager {
        private static bool m_HostsClosed = false;

        private static ServiceHost[] m_ServiceHosts;

        /// <summary>
        /// Builds the hosts once; repeated calls return early so OpenHosts does not create
        /// duplicate hosts on the same pipe addresses.
        /// </summary>
        private static void Initialize() {
            if (m_ServiceHosts != null) { return; }

            m_ServiceHosts = new ServiceHost[2];

            m_ServiceHosts[0] = new ServiceHost(typeof(ProjectManagement));
            m_ServiceHosts[0].AddServiceEndpoint(ServiceEndpoints.ProjectManagementEndpoint);

            m_ServiceHosts[1] = new ServiceHost(typeof(PublishEdits));
            m_ServiceHosts[1].AddServiceEndpoint(ServiceEndpoints.PublishEditsEndpoint);
        }

        /// <summary>
        /// Utility to open hosts in the correct sequence.
        /// </summary>
        public static void OpenHosts() {
            Initialize();

            // Hosts open in array order, project management first. If one fails to open, the ones
            // before it stay open.
            foreach (ServiceHost host in m_ServiceHosts) { host.Open(); }
        }

        /// <summary>
        /// Utility to close hosts in the correct sequence.
        /// </summary>
        public static void CloseHosts() {
            // Closing before OpenHosts was ever called is a caller error, not a no-op.
            if (m_ServiceHosts == null) {
                throw new InvalidOperationException("The service hosts have not been opened");
            }

            foreach (ServiceHost host in m_ServiceHosts) {
                // A host still in Created state means opening never ran for it, and Close on it
                // would not reflect a real shutdown.
                if (host.State == CommunicationState.Created) { 
                    throw new InvalidOperationException("The service hosts have not been opened"); 
                }

                // A timeout only means the sessions did not finish closing in time; shutdown
                // carries on to the remaining hosts.
                try {
                    host.Close();
                } catch (TimeoutException) {
                    // We requested the session be closed, but we don't care if it is because we are exiting.
                }
            }

            // Set only after every host was asked to close; an exception other than a timeout
            // leaves it false.
            m_HostsClosed = true;
        }

        /// <summary>
        /// Have all hosts been closed.
        /// </summary>
        public static bool HostsClosed { get { return m_HostsClosed; } }
    }
}
