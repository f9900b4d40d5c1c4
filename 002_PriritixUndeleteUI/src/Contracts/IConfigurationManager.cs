/*
 * Declares how configuration data is fetched and sent, returned as an XML string, and checked for
 * changes.
 */
namespace Priritix.Undelete.UI.Contracts
{
    public interface IConfigurationManager
    {
        void GetData();
        void SendData();
        string GetXMLData();
        bool HasChanges();
    };
}
