// Stands in for the Unity engine: UnityEngine.Networking (UnityWebRequest) and WWWForm, doing real HTTP with System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Form fields sent url-encoded with a POST.</summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            mFields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>The fields as an application/x-www-form-urlencoded body.</summary>
        internal byte[] Encode()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> f in mFields)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value ?? ""));
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Holds what came back.</summary>
    public class DownloadHandler
    {
        internal byte[] mData;

        public string text
        {
            get { return mData == null ? null : Encoding.UTF8.GetString(mData); }
        }
    }

    /// <summary>The running send of a UnityWebRequest; a coroutine may yield it.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    /// <summary>An HTTP request sent with HttpClient on a worker thread; isDone turns true when the answer is in.</summary>
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient sClient = new HttpClient();

        readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>();
        byte[] mBody;
        string mContentType;
        Dictionary<string, string> mResponseHeaders;
        UnityWebRequestAsyncOperation mOperation;
        readonly System.Threading.CancellationTokenSource mCancel = new System.Threading.CancellationTokenSource();
        bool mAborted;

        readonly string mUrl;
        readonly string mMethod;

        UnityWebRequest(string url, string method)
        {
            mUrl = url;
            mMethod = method;
            downloadHandler = new DownloadHandler();
        }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// The value is stored and never read, so HttpClient alone decides how the body is sent.
        /// </summary>
        public bool chunkedTransfer { get; set; }

        /// <summary>Seconds before the request is given up (0: no limit).</summary>
        public int timeout { get; set; }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET");
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, "POST");
            r.mBody = formData.Encode();
            r.mContentType = "application/x-www-form-urlencoded";
            return r;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, "PUT");
            r.mBody = bodyData;
            return r;
        }

        public void SetRequestHeader(string name, string value)
        {
            // A header set after SendWebRequest is accepted here, unlike Unity, which throws once
            // the request has been sent. Run reads mContentType and mHeaders on its worker thread,
            // so such a late value may or may not go out with the request.
            if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
            {
                mContentType = value;
            }
            else
            {
                mHeaders[name] = value;
            }
        }

        /// <summary>The response headers, or null when no answer came.</summary>
        public Dictionary<string, string> GetResponseHeaders()
        {
            return mResponseHeaders;
        }

        /// <summary>Starts the request; the operation's isDone turns true when it has finished.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (mOperation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent.");
            }
            mOperation = new UnityWebRequestAsyncOperation();
            if (timeout > 0)
            {
                mCancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            // Run goes to a thread-pool thread, so responseCode, error, the response headers and
            // the downloaded bytes are written off the main thread. Unity updates them on the main
            // thread.
            Task.Run(Run);
            return mOperation;
        }

        /// <summary>Stops a running transfer; its error then reads "Request aborted".</summary>
        public void Abort()
        {
            mAborted = true;
            mCancel.Cancel();
        }

        /// <summary>Aborts a transfer still running and releases it.</summary>
        public void Dispose()
        {
            Abort();
        }

        async Task Run()
        {
            try
            {
                using (HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(mMethod), mUrl))
                {
                    if (mBody != null)
                    {
                        msg.Content = new ByteArrayContent(mBody);
                        if (mContentType != null)
                        {
                            msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(mContentType);
                        }
                    }
                    foreach (KeyValuePair<string, string> h in mHeaders)
                    {
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (HttpResponseMessage resp = await sClient.SendAsync(msg, mCancel.Token).ConfigureAwait(false))
                    {
                        byte[] bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers)
                        {
                            headers[h.Key] = string.Join(", ", h.Value);
                        }
                        responseCode = (long)resp.StatusCode;
                        mResponseHeaders = headers;
                        if (downloadHandler != null)
                        {
                            downloadHandler.mData = bytes;
                        }
                        if (!resp.IsSuccessStatusCode)
                        {
                            error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = mAborted ? "Request aborted"
                    : e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
            }
            mOperation.Finish();
        }
    }
}
