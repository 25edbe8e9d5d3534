// Stand-in for Unity's UnityEngine.Networking: there is no network here, so every request completes with an error.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; }

        public string method { get; }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public long responseCode => 0;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? string.Empty);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            // Nothing is sent: a frame later the request always ends with ConnectionError, unlike
            // Unity, which really contacts the host.
            Player.NextFrame(() =>
            {
                isDone = true;
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
                operation.Complete();
            });
            return operation;
        }

        public string GetResponseHeader(string name) => null;

        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) => webRequest = request;

        public UnityWebRequest webRequest { get; }
    }
}
