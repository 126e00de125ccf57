using System.ServiceModel;

namespace Brimeto.SSM.Contracts
{
}
