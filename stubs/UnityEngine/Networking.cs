// Stand-in for the Unity engine's UnityWebRequest (GET): the request runs on HttpClient in the
// background; a coroutine yields on the operation SendWebRequest returns until it is done.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this a second time starts another request in this stub; Unity throws
            // InvalidOperationException once a request has been sent.
            var op = operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, url), cancel.Token);
                    downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    if (response.IsSuccessStatusCode) result = Result.Success;
                    else { result = Result.ProtocolError; error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase; }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e is OperationCanceledException ? "Request aborted" : e.Message;
                }
                op.done = true;
            });
            return op;
        }

        public void Dispose() => cancel.Cancel();
    }
}
