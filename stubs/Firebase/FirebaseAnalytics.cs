// Stand-in for Firebase Analytics (Firebase is not in this build): each event is printed to the log instead of being sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
    /// <summary>
    /// Prints each event with its parameters, and each screen, through Debug.Log.
    /// </summary>
    public sealed class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            List<string> values = new List<string>();
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    values.Add(parameter.ToString());
                }
            }
            Debug.Log("FirebaseAnalytics event " + name + " (" + string.Join(", ", values) + ")");
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("FirebaseAnalytics screen " + screenName + " (" + screenClass + ")");
        }
    }

    /// <summary>
    /// A named event parameter holding a whole number or a string.
    /// </summary>
    public class Parameter : IDisposable
    {
        readonly string m_Name;
        readonly object m_Value;

        public Parameter(string parameterName, long parameterValue)
        {
            m_Name = parameterName;
            m_Value = parameterValue;
        }

        public Parameter(string parameterName, string parameterValue)
        {
            m_Name = parameterName;
            m_Value = parameterValue;
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            return m_Name + "=" + m_Value;
        }
    }
}
