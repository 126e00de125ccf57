using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Brimeto.SSM.Contracts;

namespace Brimeto.Survey.Project.SyncService {
    /// <summary>
    /// Utility class for service endpoints. Although the service descriptions are not large, the requirement for 
    /// constructing duplicate endpoints that only specify multiple contracts makes it worthwhile to put them in a 
    /// central location.
    /// </summary>
    public static class ServiceEndpoints {
        /// <summary>Endpoint for communication with the Project Management services.</summary>
        public static ServiceEndpoint ProjectManagementEndpoint {
            // Each read builds a new endpoint, so callers never share or mutate one binding
            // instance between hosts.
            get {
                ContractDescription contract = ContractDescription.GetContract( typeof( IProjectManagement ) );
                // Transport security on a named pipe restricts callers to the local machine's
                // authenticated Windows identities.
                NetNamedPipeBinding binding = new NetNamedPipeBinding( NetNamedPipeSecurityMode.Transport );
                // An infinite receive timeout keeps idle client sessions open; without it WCF
                // faults a session after its default idle period.
                binding.ReceiveTimeout = TimeSpan.MaxValue;
                EndpointAddress address = new EndpointAddress( "net.pipe://localhost/Brimeto/Survey/Project/ProjectManagement" );
                return new ServiceEndpoint( contract, binding, address );
            }
        }

        /// <summary>Metadata exchange endpoint for the Project Management services.</summary>
        public static ServiceEndpoint ProjectManagementMetadataEndpoint {
            get {
                // Metadata endpoints are built here but not added by ServiceHostsManager, so tools
                // cannot query them unless a host adds them.
                return new ServiceEndpoint( ContractDescription.GetContract( typeof( IMetadataExchange ) ),
                    MetadataExchangeBindings.CreateMexNamedPipeBinding(),
                    new EndpointAddress( "net.pipe://localhost/Brimeto/Survey/Project/ProjectManagement/mex" ) );
            }
        }

        /// <summary>Endpoint for communication with the publication services.</summary>
        public static ServiceEndpoint PublishEditsEndpoint {
            get {
                ContractDescription contract = ContractDescription.GetContract( typeof( IPublishEdits ) );
                NetNamedPipeBinding binding = new NetNamedPipeBinding( NetNamedPipeSecurityMode.Transport );
                // Published entities can be large, so the message cap is raised from the WCF
                // default of 65,536 bytes to the largest value the binding accepts.
                binding.MaxReceivedMessageSize = Int32.MaxValue;
                // Sessions on this endpoint hold storage open between calls, so they must not time
                // out while a client is idle.
                binding.ReceiveTimeout = TimeSpan.MaxValue;
                EndpointAddress address = new EndpointAddress( "net.pipe://localhost/Brimeto/Survey/Project/PublishEdits" );
                return new ServiceEndpoint( contract, binding, address );
            }
        }

        /// <summary>Metadata exchange endpoint for the publication services.</summary>
        public static ServiceEndpoint PublishEditsMetadataEndpoint {
            get {
                return new ServiceEndpoint( ContractDescription.GetContract( typeof( IMetadataExchange ) ),
                    MetadataExchangeBindings.CreateMexNamedPipeBinding(),
                    new EndpointAddress( "net.pipe://localhost/Brimeto/Survey/Project/PublishEdits/mex" ) );
            }
        }
    }
}
