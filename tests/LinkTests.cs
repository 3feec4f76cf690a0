using System.Linq;
using System.Text;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Links, push messages and the web view's own events, through the phone.
    /// </summary>
    public class LinkTests
    {
        /// <summary>
        /// Serves app/external-url-list from the web folder with two comma-separated entries. The
        /// taps below show that an address counts as external when its host is partner.example or
        /// its path holds /outlink.
        /// </summary>
        static PhoneRun WithExternalList()
        {
            var phone = new PhoneRun();
            phone.Serve("app/external-url-list", Encoding.UTF8.GetBytes("partner.example,/outlink"));
            return phone;
        }

        [Fact]
        public void ListedAddressesOpenInTheBrowserAndOthersLoadInThePage()
        {
            var output = WithExternalList().Run("wait 0.5\ntap http://partner.example/deal\ntap http://news.example/outlink/1\ntap http://www.shop.example/item/2\n");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=http://partner.example/deal } -> com.android.chrome", output);
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=http://news.example/outlink/1 } -> com.android.chrome", output);
            // Only the start page and the shop item load in the page. The two external addresses
            // open in Chrome and print no load line.
            Assert.Equal(new[] { "http://www.shop.example", "http://www.shop.example/item/2" },
                PhoneRun.Lines(output, "load ").Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void WithoutTheListNothingCountsAsExternal()
        {
            // With no list served, even partner.example loads in the page.
            var output = new PhoneRun().Run("tap http://partner.example/deal\n");
            Assert.Contains("load http://partner.example/deal ", output);
            Assert.DoesNotContain("com.android.chrome", output);
        }

        [Fact]
        public void PaymentSchemesStartTheirAppOrItsStorePage()
        {
            // --install puts the ISP payment app on the phone, so its scheme opens it directly.
            // The kftc-bankpay scheme has no installed app, so it opens the store page of
            // com.kftc.bankpay.android.
            var output = new PhoneRun().Run("tap ispmobile://pay?order=1\ntap kftc-bankpay://pay\n", "--install", "kvp.jjy.MispAndroid320");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=ispmobile://pay?order=1 } -> kvp.jjy.MispAndroid320", output);
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=market://details?id=com.kftc.bankpay.android } -> com.android.vending", output);

            // The same tap without the install goes to the ISP app's store page instead.
            output = new PhoneRun().Run("tap ispmobile://pay?order=1\n");
            Assert.Contains("dat=market://details?id=kvp.jjy.MispAndroid320 } -> com.android.vending", output);
        }

        [Fact]
        public void IntentAddressesStartTheAppOrTheStorePageOfTheirPackage()
        {
            // An intent: address names its scheme and package in the #Intent fragment. With that
            // package absent, its store page opens.
            var output = new PhoneRun().Run("tap intent://pay?order=2#Intent;scheme=examplepay;package=com.example.pay;end\n");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=market://details?id=com.example.pay } -> com.android.vending", output);

            output = new PhoneRun().Run("tap intent://pay?order=2#Intent;scheme=examplepay;package=com.example.pay;end\n", "--install", "com.example.pay=examplepay");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=examplepay://pay?order=2 } -> com.example.pay", output);

            // An intent: address with no scheme and no path still goes to the store page, even
            // though the package is installed.
            output = new PhoneRun().Run("tap intent:#Intent;package=com.example.pay;end\n", "--install", "com.example.pay=examplepay");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=market://details?id=com.example.pay } -> com.android.vending", output);
        }

        [Fact]
        public void TheFileInputReceivesOneImageOrSeveralFiles()
        {
            var phone = new PhoneRun();
            phone.Put("DCIM/a.mp4", PhoneRun.Video);
            phone.Put("DCIM/b.jpg", PhoneRun.Picture);
            var output = phone.Run("pick DCIM/a.mp4 DCIM/b.jpg\nfile image/*\npick DCIM/a.mp4 DCIM/b.jpg\nfile application/pdf\nfile\n");
            var received = PhoneRun.Lines(output, "file input receives ");
            Assert.Equal(3, received.Length);
            // Substring(20) skips the 20 characters of "file input receives ", leaving the
            // space-separated file list.
            Assert.Single(received[0].Substring(20).Split(' '));
            Assert.Equal(2, received[1].Substring(20).Split(' ').Length);
            Assert.Equal("file input receives nothing", received[2]);
        }

        [Fact]
        public void WithoutAFilePickerTheFileInputShowsTheNotSupportedAlert()
        {
            // Uninstalling the documents UI package leaves no file picker, so the file input falls
            // back to the not-supported alert.
            var output = new PhoneRun().Run("file image/*\n", "--uninstall", "com.android.documentsui");
            Assert.Contains("alert \"Error\" \"This function is not supported on this device.\" [OK]", output);
        }

        [Fact]
        public void APopupOpensAWindowThatFollowsTheExternalRule()
        {
            // Through the web view stub, Popup asks the chrome client to create a window. When the
            // app hands back a web view, that view taps the URL, prints "popup window opens", and
            // an on-site address loads in it.
            var output = WithExternalList().Run("wait 0.5\npopup http://www.shop.example/popup\n");
            Assert.Contains("popup window opens", output);
            Assert.Contains("load http://www.shop.example/popup ", output);

            // The tap in the new window follows the same external rule, so a listed host goes to
            // Chrome and never loads.
            output = WithExternalList().Run("wait 0.5\npopup http://partner.example/p\n");
            Assert.Contains("activity Intent { act=android.intent.action.VIEW dat=http://partner.example/p } -> com.android.chrome", output);
            Assert.DoesNotContain("load http://partner.example", output);
        }

        [Fact]
        public void BackGoesBackInTheHistoryThenEndsTheApp()
        {
            // The first back returns to the start page, and the web view stub prints its load
            // again. The second back, with no history left, ends the app, so "exit" is the last
            // output.
            var output = new PhoneRun().Run("tap http://www.shop.example/a\nback\nback\n");
            Assert.Equal(new[] { "http://www.shop.example", "http://www.shop.example/a", "http://www.shop.example" },
                PhoneRun.Lines(output, "load ").Select(l => l.Split(' ')[1]));
            Assert.EndsWith("exit", output.Trim());
        }

        [Fact]
        public void APushShowsTheNotificationAndTappingItOpensItsPath()
        {
            var phone = new PhoneRun();
            phone.Serve("img/p.jpg", PhoneRun.Picture);
            // The picture is served as img/p.jpg, the path part of imageUrl. The notification line
            // must report the served picture's byte count. The notification command taps the
            // notification, so its path is the last page loaded.
            var output = phone.Run("push {\"title\":\"Sale\",\"body\":\"Today only\",\"imageUrl\":\"http://img.example/img/p.jpg\",\"path\":\"http://www.shop.example/event\"}\nnotification\n");
            Assert.Contains("eval window.evalFromCSharp('push_received')", output);
            Assert.Contains($"notification \"Sale\" \"Today only\" picture {PhoneRun.Picture.Length} bytes", output);
            Assert.Equal("http://www.shop.example/event", PhoneRun.Lines(output, "load ").Last().Split(' ')[1]);
        }

        [Fact]
        public void ANotificationPathOffTheSiteLeavesTheStartPage()
        {
            // When the path is off the site, tapping the notification loads the start page again
            // instead of the path, and without an imageUrl the picture is "none".
            var output = new PhoneRun().Run("push {\"title\":\"A\",\"body\":\"B\",\"path\":\"http://other.example/z\"}\nnotification\n", "--api", "28");
            Assert.Contains("notification \"A\" \"B\" picture none", output);
            Assert.Equal(new[] { "http://www.shop.example", "http://www.shop.example" }, PhoneRun.Lines(output, "load ").Select(l => l.Split(' ')[1]));
        }

        [Fact]
        public void LinksOpenTheAppAtTheirPageWhenItIsOnTheSite()
        {
            var output = new PhoneRun().Run("link customrenderer://http://www.shop.example/item/2\nlink http://www.shop.example/item/3\nlink customrenderer://http://other.example/x\nlink http://other.example/y\n");
            Assert.Equal(new[] { "http://www.shop.example", "http://www.shop.example/item/2", "http://www.shop.example/item/3", "http://www.shop.example" },
                PhoneRun.Lines(output, "load ").Select(l => l.Split(' ')[1]));
            Assert.Contains("dat=http://other.example/y } -> com.android.chrome", output);
        }

        [Fact]
        public void TheFirstLaunchOpensAtItsDynamicLink()
        {
            var output = new PhoneRun().Run("", "--dynamic-link", "https://www.shop.example/promo");
            Assert.Equal("https://shop.example/promo", PhoneRun.Lines(output, "load ").Single().Split(' ')[1]);
        }
    }
}
