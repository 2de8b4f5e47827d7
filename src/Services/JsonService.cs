/*
 * Sends JSON requests over one WebClient that is created on first use and reused by every call on
 * the instance. Get and Post start an asynchronous download or upload and attach a one-shot
 * completion handler. That handler deserializes the body with Json.NET into TResponse, passes it
 * to onComplete, and routes any failure to onError. PostDirect does the same POST synchronously
 * and returns the result or throws. Each request sets the JSON header, the device-id header from
 * HardwareProvider and UTF-8 encoding before sending.
 */
using System;
using System.Text;
using System.Net;
using Newtonsoft.Json;
using ServiceTimesheet.App.Native.Providers;

namespace ServiceTimesheet.App.Native.Services
{
    public class JsonService : BaseJsonService
    {
        public override void Get<TResponse>(string url, Action<TResponse> onComplete, Action<Exception> onError)
        {
            if (this.client == null)
                this.client = new WebClient();

            DownloadStringCompletedEventHandler handler = null;
            // The handler is assigned inside the expression so the lambda can refer to itself and
            // unsubscribe.
            client.DownloadStringCompleted += handler = (s, e) =>
                {
                    // Detached first, so later calls on this client run only their own callbacks.
                    client.DownloadStringCompleted -= handler;
                    TResponse response = default(TResponse);
                    try
                    {
                        // Reading e.Result throws when the download failed or was cancelled, so
                        // network errors reach onError through the same catch as bad JSON. An
                        // exception thrown by onComplete itself also lands in onError.
                        response = JsonConvert.DeserializeObject<TResponse>(e.Result);

                        // Update completed
                        onComplete(response);
                    }
                    catch (Exception ex)
                    {
                        onError(ex);
                    }
                };
            // Headers are set on the shared client and stay in place for later calls on it.
            client.Headers[HttpRequestHeader.Accept] = "application/json";
            client.Headers["device-id"] = HardwareProvider.Default.DeviceId;
            client.Encoding = System.Text.Encoding.UTF8;
            client.DownloadStringAsync(new Uri(url));
        }
        public override void Post<TResponse>(string url, string jsonData, Action<TResponse> onComplete, Action<Exception> onError)
        {
            if (this.client == null)
                this.client = new WebClient();

            UploadDataCompletedEventHandler handler = null;
            client.UploadDataCompleted += handler = (s, e) =>
                {
                    client.UploadDataCompleted -= handler;
                    // Errors are checked before e.Result is read. A null Result with no Error
                    // still goes to onError, carrying a null exception.
                    if (e.Error == null && e.Result != null)
                    {
                        TResponse response = default(TResponse);
                        try
                        {
                            String json = System.Text.Encoding.UTF8.GetString(e.Result);
                            response = JsonConvert.DeserializeObject<TResponse>(json);

                            // Update completed
                            onComplete(response);
                        }
                        catch (Exception ex)
                        {
                            onError(ex);
                        }
                    }
                    else onError(e.Error);
                };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            client.Headers["device-id"] = HardwareProvider.Default.DeviceId;
            client.Encoding = System.Text.Encoding.UTF8;
            byte[] data = System.Text.Encoding.UTF8.GetBytes(jsonData);
            client.UploadDataAsync(new Uri(url), "POST", data);
        }

        #region Direct call to the service and get the return Model T
        public T PostDirect<T>(string url, string jsonData)
        {
            if (this.client == null)
            {
                this.client = new WebClient();
            }
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            client.Headers["device-id"] = HardwareProvider.Default.DeviceId;
            client.Encoding = System.Text.Encoding.UTF8;
            // Blocks the calling thread until the reply arrives. Network and HTTP errors surface
            // as exceptions to the caller, and the reply is decoded as UTF-8 before deserializing.
            byte[] response = client.UploadData(new Uri(url), "POST", System.Text.Encoding.UTF8.GetBytes(jsonData));
            return JsonConvert.DeserializeObject<T>(System.Text.Encoding.UTF8.GetString(response));
        }
        #endregion
    }
}
