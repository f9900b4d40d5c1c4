namespace Priritix.Undelete.UI.Contracts
{
    public interface IAboutUndelete
    {
    }
}
