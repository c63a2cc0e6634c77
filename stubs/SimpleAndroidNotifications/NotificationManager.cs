// Stand-in for Simple Android Notifications' NotificationManager (the plugin is not in this build): prints what it schedules and cancels.
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// Local notifications, printed through Debug.Log instead of being posted. The icon parameter is
    /// typed Enum because the plugin's NotificationIcon enum lives in the game's own tree
    /// (src/Assets/SimpleAndroidNotifications), which this assembly cannot see.
    /// </summary>
    public static class NotificationManager
    {
        static int s_LastId;

        /// <summary>
        /// Schedules a notification after delay; returns its id.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, Enum smallIcon = null)
        {
            s_LastId++;
            Debug.Log("Notification " + s_LastId + " scheduled in " + delay + ": \"" + title + "\" \"" + message + "\" icon " + smallIcon);
            return s_LastId;
        }

        public static void CancelAll()
        {
            Debug.Log("Notifications cancelled");
        }
    }
}
