// Stand-in for the Fyber SDK's ad requests (Fyber is not in this build): every request is answered with a rewarded video that is then watched to the end.
namespace FyberPlugin
{
    public interface IRequestCallback
    {
    }

    public interface IVirtualCurrencyCallback
    {
    }

    /// <summary>
    /// Base of the SDK's requesters.
    /// </summary>
    public abstract class Requester<T, V> where T : Requester<T, V>
    {
        /// <summary>
        /// Asks the SDK for an offer; the answer comes through FyberCallback.
        /// </summary>
        public abstract void Request();
    }

    /// <summary>
    /// Asks for a rewarded video. The stand-in always has one: AdAvailable comes on the next frame.
    /// </summary>
    public sealed class RewardedVideoRequester : Requester<RewardedVideoRequester, IRequestCallback>
    {
        RewardedVideoRequester()
        {
        }

        public static RewardedVideoRequester Create()
        {
            return new RewardedVideoRequester();
        }

        public RewardedVideoRequester NotifyUserOnCompletion(bool shouldNotifyUserOnCompletion)
        {
            return this;
        }

        public override void Request()
        {
            FyberCallback.PostAdAvailable(new Ad(AdFormat.REWARDED_VIDEO));
        }
    }

    /// <summary>
    /// Asks for the virtual currency earned (the game holds one but never asks).
    /// </summary>
    public sealed class VirtualCurrencyRequester : Requester<VirtualCurrencyRequester, IVirtualCurrencyCallback>
    {
        VirtualCurrencyRequester()
        {
        }

        public override void Request()
        {
        }
    }
}
