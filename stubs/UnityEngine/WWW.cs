// Stand-in for the game engine's WWW (UnityEngine): a GET, or a POST of form bytes, done over real
// HTTP in the background. The WWW_BASE setting (e.g. http://127.0.0.1:8090) takes the place of every
// URL's scheme and host, so the code's own addresses reach a server on this machine; it does the same
// for the process's .NET web requests to http:// addresses.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;
        string body = string.Empty;
        string failure;

        [ModuleInitializer]
        internal static void RebaseWebRequests()
        {
            WebRequest.RegisterPrefix("http://", new Rebased());
        }

        class Rebased : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(Rebase(uri));
            }
        }

        /// <summary>The address with WWW_BASE, when it is set, in place of its scheme and host.</summary>
        static Uri Rebase(Uri uri)
        {
            string rebase = Environment.GetEnvironmentVariable("WWW_BASE");
            return string.IsNullOrEmpty(rebase) ? uri : new Uri(rebase.TrimEnd('/') + uri.PathAndQuery);
        }

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, byte[] postData)
        {
            Task.Run(() => Fetch(url, postData));
        }

        public bool isDone { get { return done; } }
        /// <summary>The answer's body; empty until it has come, and on failure.</summary>
        public string text { get { return body; } }
        /// <summary>Null on success.</summary>
        public string error { get { return failure; } }

        async Task Fetch(string url, byte[] postData)
        {
            try
            {
                Uri target = Rebase(new Uri(url));
                HttpResponseMessage response;
                if (postData == null)
                {
                    response = await client.GetAsync(target);
                }
                else
                {
                    ByteArrayContent form = new ByteArrayContent(postData);
                    form.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    response = await client.PostAsync(target, form);
                }
                string content = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    body = content;
                }
                else
                {
                    failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            done = true;
        }

        /// <summary>Form encoding: spaces as '+', other reserved bytes as lower-case %xx.</summary>
        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }

        public static string UnEscapeURL(string s) { return HttpUtility.UrlDecode(s); }
    }
}
