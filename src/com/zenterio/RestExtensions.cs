/*
 * Fire-and-forget HTTP helpers on Uri. GET and the two public POST variants start the request on a
 * thread-pool task and return a RestResultHandler immediately. That task blocks for the response
 * and passes it to handleResp, which parses a successful body into onResult and sends any other
 * outcome to onError. Callbacks therefore run on a background thread, and callbacks assigned on
 * the returned handler only take effect if set before the response is handled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using JsonFx.Serialization;

namespace com.zenterio
{
    public static class RestExtensions
    {
        #region REST

        /// <summary>
        /// A new HttpClient is created for each call and disposed when the background task
        /// finishes.
        /// </summary>
        public static RestResultHandler<T> GET<T>(this Uri self, Action<T> onResult)
        {

            var results = new RestResultHandler<T>();
            results.onResult = onResult;
            Task.Run(() =>
            {
                using (var client = new HttpClient())
                {
                    using (var task = client.GetAsync(self))
                    {
                        // Blocking on Result is fine here since this is already off the calling
                        // thread.
                        results.handleResp(task);
                    }
                }
            });
            return results;
        }

        /// <summary>
        /// The content is serialized to JSON by the handler's parseToJson and sent as
        /// StringContent, whose default type is text/plain with UTF-8. A null onResult keeps the
        /// handler's no-op default.
        /// </summary>
        public static RestResultHandler<V> POST<T, V>(this Uri self, T content, Action<V> onResult = null)
        {
            var results = new RestResultHandler<V>();
            if (onResult != null)
                results.onResult = onResult;
            self.POST(new StringContent(results.parseToJson(content)), results);
            return results;
        }

        /// <summary>
        /// Sends the dictionary as application/x-www-form-urlencoded fields.
        /// </summary>
        public static RestResultHandler<V> POST<V>(this Uri self, Dictionary<string, string> form, Action<V> onResult = null)
        {
            var results = new RestResultHandler<V>();
            if (onResult != null)
                results.onResult = onResult;
            self.POST(new FormUrlEncodedContent(form), results);
            return results;
        }

        /// <summary>
        /// Shared by both public POST overloads, so they differ only in how the body is encoded.
        /// </summary>
        private static void POST<V>(this Uri self, HttpContent content, RestResultHandler<V> h)
        {
            Task.Run(() =>
            {
                using (var client = new HttpClient())
                {
                    using (var task = client.PostAsync(self, content))
                    {
                        h.handleResp(task);
                    }
                }
            });
        }

        public class RestResultHandler<T>
        {
            /// <summary>
            /// Non-success status codes go to onError; so does a transport failure, as Service
            /// Unavailable.
            /// </summary>
            public virtual void handleResp(Task<HttpResponseMessage> restTask)
            {
                HttpResponseMessage response;
                try
                {
                    // Result blocks, and a transport failure such as a DNS error, refused
                    // connection or timeout surfaces here as an AggregateException.
                    response = restTask.Result;
                }
                catch (AggregateException)
                {
                    response = new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
                }
                if (response.IsSuccessStatusCode)
                {
                    using (var task = response.Content.ReadAsStringAsync())
                    {
                        // The body is read synchronously; an exception from parsing or from
                        // onResult is not caught in this method.
                        onResult(parseFromJson(task.Result));
                    }
                }
                else
                    onError(response);
            }

            /// <summary>
            /// When T is string, the raw body is returned unchanged, which is how Rollbar's
            /// GET&lt;string&gt; receives plain text. Any other type goes through the reader
            /// returned by IO.newDefaultJsonReader.
            /// </summary>
            public T parseFromJson(string result)
            {
                if (typeof(T) == typeof(string))
                    return (T)(object)result;
                return IO.newDefaultJsonReader().Read<T>(result);
            }

            public string parseToJson(object content)
            {
                return IO.newDefaultJsonWriter().Write(content);
            }

            /// <summary>
            /// No-op defaults let handleResp call either callback without null checks.
            /// </summary>
            public Action<T> onResult = r => { };
            public Action<HttpResponseMessage> onError = e => { };

        }
        #endregion

    }
}
