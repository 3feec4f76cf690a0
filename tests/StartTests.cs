/*
 * Checks the launch from the printed output. The start page must load before the bridge script is
 * evaluated, and both must come before back ends the app. The user agent must lack the web view
 * marker and end in VM_ANDROID_APP. An offline launch only shows the network alert, and linkshare
 * opens the share sheet.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheSiteWithTheBridgeAndBackAtTheFirstPageEndsTheApp()
        {
            var output = new PhoneRun().Run("back\n");
            var lines = output.Split('\n');
            int load = System.Array.FindIndex(lines, l => l.StartsWith("load http://www.shop.example ua="));
            int bridge = System.Array.FindIndex(lines, l => l.StartsWith("eval ") && l.Contains("invokeCSharpAction") && l.Contains("getAvaliableMethod"));
            int exit = System.Array.FindIndex(lines, l => l.Trim() == "exit");
            // FindIndex gives -1 for a missing line, so a missing load, bridge or exit line fails
            // this order check.
            Assert.True(load >= 0 && load < bridge && bridge < exit, output);
            // The agent is the text after "ua=" on the load line. The web settings stub's default
            // agent contains "wv", so its absence shows the phone replaces that default.
            var agent = lines[load].Trim().Substring(lines[load].IndexOf("ua=") + 3);
            Assert.DoesNotContain("wv", agent);
            Assert.EndsWith(" VM_ANDROID_APP", agent);
        }

        [Fact]
        public void OfflineShowsTheNetworkAlertAndLoadsNothing()
        {
            var output = new PhoneRun().Run("", "--offline");
            Assert.Contains("alert \"No network\" \"Please check the internet connection and try again.\" [OK]", output);
            Assert.Empty(PhoneRun.Lines(output, "load "));
        }

        [Fact]
        public void LinkshareOpensTheShareSheetWithTheAddress()
        {
            var output = new PhoneRun().Run("js {\"action\":\"linkshare\",\"url\":\"http://www.shop.example/item/1\"}\n");
            Assert.Contains("share sheet http://www.shop.example/item/1", output);
        }
    }
}
