namespace Priritix.Undelete.UI.Contracts
{
    public interface IEmptyRecoveryBin
    {
    }
}
