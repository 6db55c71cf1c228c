namespace Brarozo.Shell
{
    /// <summary>
    /// Pages of the vendor's web site opened in the browser.
    /// </summary>
    internal static class OnlineUrl
    {
        public const string WebsiteHomePage = "http://www.vendor.example/solrevan/";
        public const string ActivationRequiredLearnMorePage = "http://www.vendor.example/solrevan/activation.html";
        public const string PurchasePage = "http://www.vendor.example/solrevan/controller.html?action=pricing";
    }

    internal static class AppConstant
    {
        public const string HOME_URL = OnlineUrl.WebsiteHomePage;
    }
}
