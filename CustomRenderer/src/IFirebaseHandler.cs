/*
 * Contract for logging string-keyed events and reading the Firebase Cloud Messaging token.
 */
using System.Collections.Generic;

namespace CustomRenderer
{
    public interface IFirebaseHandler
    {
        void LogEvent(Dictionary<string, string> dict);
        string GetFCMToken();
    }
}
