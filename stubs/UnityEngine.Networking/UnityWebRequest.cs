// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine, 2018/2019 API: isNetworkError/isHttpError): a real HTTP
// GET through HttpClient. Every request goes to the base address of this machine's setting SEABATTLE_WEB_BASE followed by
// the path and query of the URL written in the code; with the setting unset the request fails as a network error, so the
// address written in the code is never reached.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private const string WebBaseSetting = "SEABATTLE_WEB_BASE";

        private readonly string _url;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _networkError;
        private volatile bool _httpError;
        private volatile string _error;
        private bool _disposed;

        private UnityWebRequest(string url)
        {
            _url = url;
            downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public CertificateHandler certificateHandler { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        public bool isNetworkError
        {
            get { return IsDone && _networkError; }
        }

        public bool isHttpError
        {
            get { return IsDone && _httpError; }
        }

        public string error
        {
            get { return IsDone ? _error : null; }
        }

        private bool IsDone
        {
            get { return _operation != null && _operation.isDone; }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            }
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its field values cannot be altered");
            }

            string target;
            var failure = ResolveTarget(out target);
            if (failure != null)
            {
                _networkError = true;
                _error = failure;
                _operation = new UnityWebRequestAsyncOperation(null);
            }
            else
            {
                _operation = new UnityWebRequestAsyncOperation(Task.Run(() => SendAsync(target, certificateHandler, _cancellation.Token)));
            }
            return _operation;
        }

        // The address on this machine that stands for _url, or the reason (returned) why there is none.
        private string ResolveTarget(out string target)
        {
            target = null;
            var webBase = Environment.GetEnvironmentVariable(WebBaseSetting);
            if (string.IsNullOrWhiteSpace(webBase))
            {
                return "Cannot resolve destination host (" + WebBaseSetting + " is not set)";
            }
            Uri original, baseUri;
            if (!Uri.TryCreate(_url, UriKind.Absolute, out original))
            {
                return "Malformed URL";
            }
            if (!Uri.TryCreate(webBase.Trim(), UriKind.Absolute, out baseUri))
            {
                return "Malformed URL (" + WebBaseSetting + ")";
            }
            target = baseUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + original.PathAndQuery;
            return null;
        }

        private async Task SendAsync(string target, CertificateHandler handler, CancellationToken cancellation)
        {
            try
            {
                using (var clientHandler = new HttpClientHandler())
                {
                    if (handler != null)
                    {
                        clientHandler.ServerCertificateCustomValidationCallback =
                            (message, certificate, chain, errors) => certificate != null && handler.Validate(certificate.GetRawCertData());
                    }
                    // HttpClient gives up after its default 100-second timeout, which lands in the
                    // general catch as a network error; Unity's request has no timeout unless one
                    // is set.
                    using (var client = new HttpClient(clientHandler))
                    using (var response = await client.GetAsync(target, cancellation).ConfigureAwait(false))
                    {
                        downloadHandler.data = await response.Content.ReadAsByteArrayAsync(cancellation).ConfigureAwait(false);
                        var code = (int)response.StatusCode;
                        if (code >= 400)
                        {
                            _httpError = true;
                            _error = string.Format("HTTP/{0} {1} {2}", response.Version, code, response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
            {
                _networkError = true;
                _error = "Request aborted";
            }
            catch (Exception ex)
            {
                _networkError = true;
                _error = "Cannot connect to destination host: " + (ex.InnerException ?? ex).Message;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_operation != null && !_operation.isDone)
            {
                _cancellation.Cancel();
            }
        }
    }
}
