/*
 * Abstract contract for callback-based JSON GET and POST calls, with a WebClient field that
 * subclasses create and reuse.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace ServiceTimesheet.App.Native.Services
{
    public abstract class BaseJsonService
    {
        protected WebClient client;
        public abstract void Get<TResponse>(string url, Action<TResponse> onComplete, Action<Exception> onError);
        public abstract void Post<TResponse>(string url, string jsonData, Action<TResponse> onComplete, Action<Exception> onError);
    }
}
