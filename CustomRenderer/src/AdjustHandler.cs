/*
 * Forwards event dictionaries to the platform IAdjustHandler resolved through the Xamarin.Forms
 * DependencyService.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CustomRenderer
{
    class AdjustHandler
    {
        /// <summary>
        /// Resolved once per instance.
        /// </summary>
        private IAdjustHandler adjustHandler = DependencyService.Get<IAdjustHandler>();

        public void LogEvent(Dictionary<string, string> dict)
        {
            adjustHandler.LogEvent(dict);
        }
    }
}
