using System.Configuration;

namespace EvreTix.Components
{
    /// <summary>
    /// The site-group settings, read from the host's appSettings on first use and settable from
    /// code.
    /// </summary>
    public static class SiteConfig
    {
        public static class SiteOption
        {
            /// <summary>
            /// "Server" for the main site, "Client" for a member site.
            /// </summary>
            public static string ServerType { get; set; } = ConfigurationManager.AppSettings["ServerType"] ?? "";

            /// <summary>
            /// The main site's /API/SitePortApi.aspx address, used by a member site.
            /// </summary>
            public static string ServerApiUrl { get; set; } = ConfigurationManager.AppSettings["ServerApiUrl"] ?? "";
        }
    }
}
