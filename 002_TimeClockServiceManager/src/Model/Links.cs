/*
 * Static, non-readonly strings holding web page addresses for licensing, help, about, support, bug
 * reports and feature requests.
 */
namespace TimeClockServiceManager.Model
{
    public class Links
    {
        public Links() { }
        /// <summary>
        /// BuyLicense and About hold the same text, as do ReportBug and RequestFeature; editing one
        /// leaves its twin unchanged.
        /// </summary>
        public static string BuyLicense = "http://www.vendor-site.example/handpunch-software/handpunch-service/";
        public static string Help = "http://www.vendor-site.example/handpunch-software/handpunch-service-help/";
        public static string About = "http://www.vendor-site.example/handpunch-software/handpunch-service/";
        public static string Support= "http://www.vendor-site.example/support/";
        public static string ReportBug = "http://www.vendor-site.example/handpunch-software/feature-request/";
        public static string RequestFeature = "http://www.vendor-site.example/handpunch-software/feature-request/";
    }
}
