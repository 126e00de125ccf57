/*
 * Kinds of change an update reports; Invalid is zero, the enum's default.
 */
namespace Brimeto.SSM.Contracts
{
    public enum UpdateAction
    {
        Invalid,

        Modify,

        Delete
    }
}
