using PrireRa.Logging;
using System;
using System.Net;

namespace PrireRa.Windows
{
    /// <summary>
    /// Gets the latest version from the server.  The version on the server should be formatted like so
    /// 1.4.6.0_2014-09-09T18:33:47
    /// The UpdateChecker will parse the Version from the string the server returns.
    /// The string output from the server should only contain the information mentioned above.  Anything extra is not tolerated.
    /// </summary>
    public class UpdateChecker
    {
        private ILogger _logger;
        public UpdateChecker(string urlToCheckUpdate, ILogger logger)
        {
            Url = urlToCheckUpdate;
            _logger = logger;
        }

        public Version LatestVersion { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Returns at once; the handler runs later when the download completes, and is the only
        /// place LatestVersion is set.
        /// </summary>
        public void CheckAsync(Action<Version> completedCallback)
        {
            using (var webClient = new WebClient())
            {
                webClient.DownloadStringCompleted += (s, e) =>
                {
                    try
                    {
                        // Replies longer than 128 characters are dropped without a log entry or
                        // callback, so the callback only runs after a short reply parses.
                        if (e.Result.Length > 128)
                            return;                        

                        LatestVersion = Version.Parse(e.Result.Split('_')[0]);
                        
                        if (completedCallback != null)
                            completedCallback(LatestVersion);
                    }
                    catch (Exception ex)
                    {
                        // Download failures also land here, because reading e.Result rethrows the
                        // download error.
                        _logger.Log(ex, Priority.High);
                    }
                };
                webClient.DownloadStringAsync(new Uri(Url));
            }
        }
    }
}
