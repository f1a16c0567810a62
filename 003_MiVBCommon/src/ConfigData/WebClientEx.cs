/*
 * Adds a settable request timeout to WebClient: each request it creates gets Timeout in
 * milliseconds, unless Timeout is zero, which keeps the default.
 */
using System;
using System.Collections.Concurrent;
using System.Net;

namespace MiVBCommon.ConfigData
{
    public class WebClientEx : WebClient
    {
        public TimeSpan Timeout { get; set; }
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if (Timeout != default(TimeSpan))
            {
                result.Timeout = (int)Timeout.TotalMilliseconds;
            }
            return result;
        }
    }
}
