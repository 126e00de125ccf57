namespace Brimeto.SSM.Contracts
{
}
