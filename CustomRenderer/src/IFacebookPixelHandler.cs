/*
 * Contract for logging one event given as string key/value pairs.
 */
using System.Collections.Generic;

namespace CustomRenderer
{
    public interface IFacebookPixelHandler
    {
        void LogEvent(Dictionary<string, string> dict);
    }
}
