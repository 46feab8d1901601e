using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SensorCore;

namespace SensorShared.NetworkCore
{
    /// <summary>
    /// Sends the sensor's requests through one HttpClient. While a fake is set, the posts or the get
    /// answer through it instead of the network.
    /// </summary>
    public class SensorNetworkCore
    {
        private static readonly HttpClient Client = new HttpClient();
        private static Func<Uri, string, HttpResponseMessage> _fakePost;
        private static Func<Uri, HttpResponseMessage> _fakeGet;

        public static void SetFakePost(Func<Uri, string, HttpResponseMessage> fakePost)
        {
            _fakePost = fakePost;
        }

        public static void SetFakeGet(Func<Uri, HttpResponseMessage> fakeGet)
        {
            _fakeGet = fakeGet;
        }

        public static Task<HttpResponseMessage> PostJson(Uri uri, string json)
        {
            if (_fakePost != null)
            {
                return Task.FromResult(_fakePost(uri, json));
            }
            return Client.PostAsync(ToServer(uri), new StringContent(json, Encoding.UTF8, "application/json"));
        }

        public static Task<HttpResponseMessage> GetJson(Uri uri)
        {
            if (_fakeGet != null)
            {
                return Task.FromResult(_fakeGet(uri));
            }
            return Client.GetAsync(ToServer(uri));
        }

        /// <summary>
        /// Sends the data as the file field of a multipart form, with the fields beside it. A fake
        /// post gets no body.
        /// </summary>
        public static Task<HttpResponseMessage> PostFile(Uri uri, Dictionary<string, string> fields, byte[] data,
            string fileFieldName)
        {
            if (_fakePost != null)
            {
                return Task.FromResult(_fakePost(uri, null));
            }
            var content = new MultipartFormDataContent();
            foreach (var field in fields)
            {
                content.Add(new StringContent(field.Value), field.Key);
            }
            content.Add(new ByteArrayContent(data), fileFieldName, fileFieldName);
            return Client.PostAsync(ToServer(uri), content);
        }

        /// <summary>
        /// Points the request at ReleaseSettings.ServerOverride when it is set.
        /// </summary>
        private static Uri ToServer(Uri uri)
        {
            if (string.IsNullOrEmpty(ReleaseSettings.ServerOverride))
            {
                return uri;
            }
            return new Uri(new Uri(ReleaseSettings.ServerOverride), uri.PathAndQuery);
        }
    }
}
