// Stand-in for Unity IAP's extension interfaces (Unity IAP is not in this build): the module type the configuration builder takes.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public abstract class AbstractPurchasingModule : IPurchasingModule
    {
    }
}
