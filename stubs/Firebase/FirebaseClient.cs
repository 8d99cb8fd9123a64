// Stand-in for the FirebaseDatabase.net package: a real REST read of the Realtime Database,
// GET {url}/{child}/.json. When FIREBASE_DATABASE_EMULATOR_HOST=host:port is set, as for
// Firebase's own emulator, https://NAME.firebaseio.com is read from http://host:port/...?ns=NAME.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        static readonly HttpClient http = new HttpClient();

        public FirebaseClient(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
        }

        public string BaseUrl { get; }

        public ChildQuery Child(string name)
        {
            return new ChildQuery(this, name);
        }

        internal async Task<string> GetAsync(string path)
        {
            var url = BaseUrl + "/" + path + "/.json";
            var emulator = Environment.GetEnvironmentVariable("FIREBASE_DATABASE_EMULATOR_HOST");
            var uri = new Uri(BaseUrl);
            if (!string.IsNullOrEmpty(emulator) && uri.Host.EndsWith(".firebaseio.com"))
            {
                var ns = uri.Host.Substring(0, uri.Host.IndexOf('.'));
                url = "http://" + emulator + "/" + path + "/.json?ns=" + ns;
            }
            var response = await http.GetAsync(url);
            // A status that is not a success throws HttpRequestException here; the package instead
            // wraps a failed request in its own FirebaseException.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }

    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }
        public T Object { get; }
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        readonly FirebaseClient client;
        readonly string path;

        public ChildQuery(FirebaseClient client, string path)
        {
            this.client = client;
            this.path = path;
        }

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            var token = JToken.Parse(await client.GetAsync(path));
            IEnumerable<FirebaseObject<T>> items;
            if (token is JObject obj)
            {
                items = obj.Properties().Select(p => new FirebaseObject<T>(p.Name, p.Value.ToObject<T>()));
            }
            else if (token is JArray array)
            {
                items = array.Select((v, i) => new FirebaseObject<T>(i.ToString(), v.Type == JTokenType.Null ? default : v.ToObject<T>()))
                    .Where(o => o.Object != null);
            }
            else
            {
                items = Enumerable.Empty<FirebaseObject<T>>();
            }
            return items.ToList();
        }
    }
}
