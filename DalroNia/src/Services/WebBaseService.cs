/*
 * Base for services that call the backend over HTTP. Each request helper builds a factory that
 * creates a new HttpRequestMessage for an endpoint under GlobalSettings, then passes it to
 * HandleRequest. HandleRequest checks the busy flag and connectivity, creates an HttpClient with
 * the timeout and auth header, and retries sends that throw, waiting a fixed back-off between
 * tries. Results come back as WebServiceResponse, with Success false and a message on failure
 * instead of an exception. The busy flag is per instance, so a second call while a send is in
 * progress is turned away.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace DalroNia.Services
{
    public abstract class WebBaseService
    {
        protected WebBaseService()
        {
        }

        protected WebBaseService(int retries)
        {
            this.Retries = retries;
        }

        /// <summary>
        /// Sets the retry count, the timeout in milliseconds and the wait between retries in
        /// milliseconds.
        /// </summary>
        protected WebBaseService(int retries, int timeOut, int backOff)
        {
            this.Retries = retries;
            this.TimeOut = timeOut;
            this._backOff = backOff;
        }

        /// <summary>
        /// Extra attempts after the first. 0 means one send; 2 means up to three.
        /// </summary>
        public int Retries { get; set; }
        public bool IsBusy => isBusy;
        /// <summary>
        /// Per-request HttpClient timeout in milliseconds; the default is 10 seconds.
        /// </summary>
        protected int TimeOut { get; set; } = 10000;
        /// <summary>
        /// Chooses which header AddAuthHeader adds. Subclasses set it before sending.
        /// </summary>
        protected AuthMode AuthMode { get; set; } = AuthMode.Bearer;

        private string accessToken;
        /// <summary>
        /// While set, HandleRequest returns "Busy." at once.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Milliseconds to wait between retries; the default is 2 seconds.
        /// </summary>
        private readonly int _backOff = 2000;

        private bool CheckCredentials()
        {
            return true;
        }

        private bool CheckWebConnection()
        {
            // Only full internet access counts. Local, constrained or unknown access is treated as
            // offline.
            return (Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet);
        }

        /// <summary>
        /// Perform HTTP Get operation to get latest data from backend.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        protected async Task<WebServiceResponse<T>> Get<T>(string action)
        {
                // A factory is passed instead of a message because an HttpRequestMessage can be
                // sent only once, so each retry needs a new one.
                Func<HttpRequestMessage> requestFunc = () =>
                        new HttpRequestMessage(HttpMethod.Get, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}");

                return await HandleRequest<T>(requestFunc, false);
        }

        /// <summary>
        /// Performs HTTP Post operation to post data to the backend.
        /// </summary>
        /// <typeparam name="T">The Complex type to return</typeparam>
        /// <typeparam name="TD"></typeparam>
        /// <param name="action"></param>
        /// <param name="data">The data to send to the service via Post</param>
        /// <returns>An instance of T of the complex type expected back from the service</returns>
        protected async Task<WebServiceResponse<T>> Post<T, TD>(string action, TD data)
        {
                // Serialized once outside the factory, so every retry reuses the same JSON.
                string json = JsonConvert.SerializeObject(data);

                Func<HttpRequestMessage> requestFunc = () =>
                        new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}")
                        { Content = new StringContent(json, Encoding.UTF8, "application/json") };

                return await HandleRequest<T>(requestFunc, false);
        }

        protected async Task<WebServiceResponse<T>> PostXml<T>(string action, string xml)
        {
            Func<HttpRequestMessage> requestFunc = () =>
                new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}")
                { Content = new StringContent(xml, Encoding.UTF8, "application/xml") };

            return await HandleRequest<T>(requestFunc, false);
        }

        protected async Task<WebServiceResponse<T>> Post<T>(string action, IEnumerable<KeyValuePair<string, string>> formData)
        {
                Func<HttpRequestMessage> requestFunc = () =>
                        new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}")
                        { Content = new FormUrlEncodedContent(formData) };

                return await HandleRequest<T>(requestFunc, false);
        }

        protected async Task<WebServiceResponse<TokenResponse>> LoginAsync(string userName, string password)
        {

            var formData = new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("username", userName),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("grant_type", "password")
                };

            // The token endpoint sits at the root, not under /api, and takes password-grant form
            // fields.
            Func<HttpRequestMessage> requestFunc = () =>
                    new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/Token")
                    { Content = new FormUrlEncodedContent(formData) };

            return await HandleRequest<TokenResponse>(requestFunc, false);
        }

        protected async Task<WebServiceResponse<TokenResponse>> LoginExternalAsync(string provider, string token)
        {
  
            var formData = new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("token", token),
                    new KeyValuePair<string, string>("grant_type", provider.ToLower()),
                };

            Func<HttpRequestMessage> requestFunc = () =>
                    new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/Token")
                    { Content = new FormUrlEncodedContent(formData) };

            return await HandleRequest<TokenResponse>(requestFunc, false);
        }
        /// <summary>
        /// Passes noResponse true, so success depends only on the status code and Data stays null.
        /// </summary>
        protected async Task<WebServiceResponse<bool?>> Post<TD>(string action, TD data)
        {

                string json = JsonConvert.SerializeObject(data);

                Func<HttpRequestMessage> requestFunc = () =>
                        new HttpRequestMessage(HttpMethod.Post, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}")
                        { Content = new StringContent(json, Encoding.UTF8, "application/json") };

                return await HandleRequest<bool?>(requestFunc, true);
        }

        protected async Task<WebServiceResponse<bool?>> Delete<TD>(string action, TD data)
        {

            string json = JsonConvert.SerializeObject(data);

            Func<HttpRequestMessage> requestFunc = () =>
                    new HttpRequestMessage(HttpMethod.Delete, $"{GlobalSettings.Instance.DefaultEndpoint}/api/{action}")
                    { Content = new StringContent(json, Encoding.UTF8, "application/json") };

            return await HandleRequest<bool?>(requestFunc, true);
        }


        protected async Task<WebServiceResponse<T>> HandleRequest<T>(Func<HttpRequestMessage> requestFunc, bool noResponse = false)
        {
            // Checked before connectivity. This early return leaves the flag unchanged.
            if (isBusy)
            {
                return new WebServiceResponse<T> { Success = false, Message = "Busy." };
            }

            int retry = 0;

            try
            {
                // The offline result keeps Success false by default. The busy flag is not set yet,
                // so nothing needs resetting.
                if (!CheckWebConnection())
                {
                    return new WebServiceResponse<T>
                    {
                        Message = "No internet connection available. Please try again later."
                    };
                }

                isBusy = true;

                // A new client per call. Headers added by AddAuthHeader are defaults, so they
                // apply to every retry.
                HttpClient client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(TimeOut) };

                AddAuthHeader(client);

                HttpResponseMessage response = null;

                // With Retries at 2, the loop runs for retry 0, 1 and 2, giving up to three sends.
                while (retry <= Retries)
                {
                    var request = requestFunc();

                    try
                    {
                        // A send that throws, from a network error or timeout, is swallowed and
                        // leaves response null. The loop then falls through to the back-off and
                        // the next attempt.
                        response = await client.SendAsync(request);
                    }
                    catch (Exception)
                    {
                        // Retry request, wait x seconds first.
                    }

                    // Cleared after the first attempt, so other calls are no longer rejected
                    // during later retries or while the body is read.
                    isBusy = false;

                    if (response != null)
                    {
                        // A non-success status returns at once without a retry; only sends that
                        // throw are retried.
                        if (response.IsSuccessStatusCode)
                        {
                            if (noResponse)
                            {
                                return new WebServiceResponse<T>
                                {
                                    Success = true
                                };
                            }

                            // For Stream results the content stream is handed back unread, and the
                            // caller must read and dispose it.
                            if (typeof(T) == typeof(Stream))
                            {
                                var result = new WebServiceResponse<T>();

                                result.Success = true;
                                result.Data = (T)(object)(await response.Content.ReadAsStreamAsync());

                                return result;
                            }

                            // Otherwise the body is read as text and parsed as JSON into T. A
                            // parse failure reaches the outer catch and becomes the general error.
                            var data = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());

                            return new WebServiceResponse<T>
                            {
                                Success = true,
                                Data = data
                            };
                        }
                        else
                        {
                            // Service responded but an error occurred.
                            return new WebServiceResponse<T>
                            {
                                Message = "Failed to make web request, please try again."
                            };
                        }

                    }

                    retry++;

                    // Wait before trying to retry.
                    await Task.Delay(_backOff);
                }

                // Reached only when every attempt threw, so response is null and the generic
                // message is used.
                return new WebServiceResponse<T>
                {
                    Message = response?.ReasonPhrase ?? "Failed to make web request, please try again."
                };
            }
            catch (Exception)
            {
                // Any other exception becomes the same generic failure with Success false.
                return GetGeneralErrorResponse<T>();
            }
        }

        /// <summary>
        /// Bearer sets the Authorization header. RegisterApiKey adds an "ApiKey" header from
        /// GlobalSettings. Any other mode adds nothing.
        /// </summary>
        private void AddAuthHeader(HttpClient client)
        {
            switch (AuthMode)
            {
                case AuthMode.Bearer:
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        break;
                    }
                case AuthMode.RegisterApiKey:
                    {

                        client.DefaultRequestHeaders.Add("ApiKey", GlobalSettings.Instance.RegisterApiKey);

                        break;
                    }
            }
        }

        private WebServiceResponse<T> GetGeneralErrorResponse<T>()
        {
            return new WebServiceResponse<T>
            {
                Message = "Failed to make web request, please try again."
            };
        }
    }
}
