/*
 * Schedules the configured notifications through SimpleAndroidNotifications when the app is
 * paused, and cancels all pending ones on resume and on wake. The object survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NotificationData
{
    public string message;
    /// <summary>
    /// Counted from the moment the app is paused.
    /// </summary>
    public double delayHours = 1;
}
public class LocalNotification : MonoBehaviour
{
    public List<NotificationData> notifications = new List<NotificationData>();

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        Cancel();
    }

    private void OnApplicationPause(bool pausing)
    {
        if (pausing)
        {
            for (int i = 0; i < notifications.Count; i++)
            {
                NotificationData data = notifications[i];
                Send(data.message, data.delayHours);
            }
        }
        else
        {
            Cancel();
        }
    }

    private void Send(string messagePhrase, double delayHours)
    {
        // Nothing is scheduled if the player has turned notifications off.
        if (!PlayerProfile.Instance().m_AllowNotifications) return;

        // Falls back to the raw phrase when the dictionary has no entry for it.
        string message = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(messagePhrase);
        if (message == null)
            message = messagePhrase;

        Assets.SimpleAndroidNotifications.NotificationManager.SendWithAppIcon(System.TimeSpan.FromHours(delayHours),
            message, "", Color.red, Assets.SimpleAndroidNotifications.NotificationIcon.Event);
    }

    public static void Cancel()
    {
        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }
}
