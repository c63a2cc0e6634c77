// Stand-in for the Fyber SDK's start-up (Fyber is not in this build): Fyber.With(...).Start() is accepted and gives the SDK's settings.
namespace FyberPlugin
{
    /// <summary>
    /// Starts the SDK with an app id, user id and security token; nothing is sent anywhere.
    /// </summary>
    public sealed class Fyber
    {
        readonly string m_AppId;

        Fyber(string appId)
        {
            m_AppId = appId;
        }

        public static Fyber With(string appId)
        {
            return new Fyber(appId);
        }

        public Fyber WithUserId(string userId)
        {
            return this;
        }

        public Fyber WithSecurityToken(string securityToken)
        {
            return this;
        }

        public Settings Start()
        {
            UnityEngine.Debug.Log("Fyber started for app " + m_AppId);
            return new Settings();
        }
    }

    /// <summary>
    /// The SDK's run-time settings (none are used).
    /// </summary>
    public class Settings
    {
    }
}
