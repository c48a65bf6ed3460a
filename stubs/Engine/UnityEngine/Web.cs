// Stand-in for UnityEngine's WWW and WWWForm: real HTTP through one HttpClient, done at construction (game time stands still meanwhile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Blocks the caller until the answer or the 30-second client timeout, so bytes, text and error
    /// are final once the constructor returns; Unity's WWW downloads in the background and is
    /// polled through isDone or yielded on in a coroutine.
    /// </summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        Texture2D decoded;

        /// <summary>Null on a 2xx answer; else "&lt;code&gt; &lt;reason&gt;" or the connection failure's message.</summary>
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Texture2D texture => decoded ??= Texture2D.FromBytes(bytes);

        /// <summary>GET (or reads the file of a file:// address).</summary>
        public WWW(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url.Substring("file://".Length));
            else Send(() => new HttpRequestMessage(System.Net.Http.HttpMethod.Get, url));
        }

        /// <summary>POST of the form's fields, url-encoded.</summary>
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        /// <summary>POST of a raw body with headers (Content-Type goes onto the body).</summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Send(() => PostRequest(url, postData, headers));
        }

        static HttpRequestMessage PostRequest(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, url);
            var content = new ByteArrayContent(postData ?? new byte[0]);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else
                        request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            request.Content = content;
            return request;
        }

        void ReadFile(string path)
        {
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e.Message; }
        }

        void Send(Func<HttpRequestMessage> makeRequest)
        {
            HttpRequestMessage request = null;
            try
            {
                request = makeRequest();
                using (HttpResponseMessage response = client.Send(request))
                {
                    using (var ms = new MemoryStream())
                    {
                        response.Content.ReadAsStream().CopyTo(ms);
                        bytes = ms.ToArray();
                    }
                    int code = (int)response.StatusCode;
                    if (code < 200 || code > 299)
                        error = code + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                request?.Dispose();
            }
        }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        /// <summary>A new dictionary each time, holding the form's Content-Type.</summary>
        public Dictionary<string, string> headers =>
            new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }
}
