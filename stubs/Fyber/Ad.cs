// Stand-in for the Fyber SDK's ads and answers (Fyber is not in this build): an ad that plays at once and is watched to the end.
namespace FyberPlugin
{
    public enum AdFormat
    {
        REWARDED_VIDEO
    }

    public enum AdStatus
    {
        OK
    }

    /// <summary>
    /// An ad ready to show.
    /// </summary>
    public class Ad
    {
        internal Ad(AdFormat format)
        {
            AdFormat = format;
        }

        public AdFormat AdFormat { get; private set; }

        /// <summary>
        /// Shows the ad. The stand-in plays it through: AdStarted, then AdFinished with status OK
        /// and message "CLOSE_FINISHED" (closed after the end), on the following frame.
        /// </summary>
        public void Start()
        {
            FyberCallback.PostAdStarted(this);
            FyberCallback.PostAdFinished(new AdResult(AdFormat, AdStatus.OK, "CLOSE_FINISHED"));
        }
    }

    /// <summary>
    /// How a shown ad ended.
    /// </summary>
    public class AdResult
    {
        internal AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }

        public AdFormat AdFormat { get; private set; }

        public AdStatus Status { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Why a request failed.
    /// </summary>
    public class RequestError
    {
        public string Description { get; internal set; }
    }

    /// <summary>
    /// The virtual currency earned since the last request.
    /// </summary>
    public class VirtualCurrencyResponse
    {
        public double DeltaOfCoins { get; internal set; }

        public string LatestTransactionId { get; internal set; }

        public string CurrencyId { get; internal set; }

        public string CurrencyName { get; internal set; }

        public bool DefaultCurrency { get; internal set; }
    }

    /// <summary>
    /// Why a virtual currency request failed.
    /// </summary>
    public class VirtualCurrencyErrorResponse
    {
        public string Message { get; internal set; }
    }
}
