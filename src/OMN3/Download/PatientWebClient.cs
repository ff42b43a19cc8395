/*
 * Two WebClient subclasses set only the Timeout on each request built through GetWebRequest. The
 * first waits two seconds and the second waits ten minutes.
 */
using System;
using System.Net;

namespace OMN3.Download
{
    public class PatientWebClientFast : WebClient
    {
        protected override WebRequest GetWebRequest (Uri uri)
        {
            var w = base.GetWebRequest (uri);
            // Two seconds is 2000 ms, which is passed to Timeout as an int.
            w.Timeout = (int)TimeSpan.FromSeconds(2).TotalMilliseconds;
            return w;
        }
    }
    public class PatientWebClientSlow : WebClient
    {
        protected override WebRequest GetWebRequest (Uri uri)
        {
            var w = base.GetWebRequest (uri);
            w.Timeout = (int)TimeSpan.FromMinutes(10).TotalMilliseconds;
            return w;
        }
    }
}
