// Stand-in for the Facebook SDK (a sign-in and social service that can't be had here). The signed-in
// user is read from the JSON file named by the FB_ACCOUNT setting:
// {"id": "...", "name": "...", "friends": [{"id": "...", "name": "..."}]}. Dialogs are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public enum HttpMethod
    {
        GET
    }

    public class FBResult
    {
        public FBResult(string text, string error = null)
        {
            Text = text;
            Error = error;
        }

        public string Text { get; }
        public string Error { get; }
    }

    public static class FB
    {
        static JsonNode account;
        static int posts;

        public static bool IsLoggedIn { get { return account != null; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            onInitComplete();
        }

        /// <summary>Signs in the FB_ACCOUNT user; without a file there, the login is cancelled.</summary>
        public static void Login(string scope = "", FacebookDelegate callback = null)
        {
            string path = Environment.GetEnvironmentVariable("FB_ACCOUNT");
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                account = JsonNode.Parse(File.ReadAllText(path));
                Console.WriteLine("Facebook login: " + account["name"]);
            }
            else
            {
                Console.WriteLine("Facebook login cancelled");
            }
            callback?.Invoke(new FBResult(new JsonObject { ["is_logged_in"] = IsLoggedIn }.ToJsonString()));
        }

        public static void Logout()
        {
            account = null;
        }

        /// <summary>Answers "me?fields=name" and "/me/friends?fields=id,name" for the signed-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate callback)
        {
            // Nothing goes over the network, unlike the real SDK, which sends the query to the
            // Graph API; here only answers built from the account file are given, and any other
            // path fails.
            string path = query.TrimStart('/').Split('?')[0];
            if (!IsLoggedIn)
            {
                callback(Failure("not logged in"));
            }
            else if (path == "me")
            {
                callback(new FBResult(new JsonObject { ["id"] = account["id"]?.ToString(), ["name"] = account["name"]?.ToString() }.ToJsonString()));
            }
            else if (path == "me/friends")
            {
                callback(new FBResult(new JsonObject { ["data"] = (account["friends"] ?? new JsonArray()).DeepClone() }.ToJsonString()));
            }
            else
            {
                callback(Failure("unknown query " + query));
            }
        }

        public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "", Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
        {
            Console.WriteLine("Feed dialog: " + linkName + " | " + linkCaption + " | " + linkDescription + " | " + link + " | " + picture);
            callback?.Invoke(IsLoggedIn ? new FBResult(new JsonObject { ["id"] = account["id"] + "_" + ++posts }.ToJsonString()) : Failure("not logged in"));
        }

        public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
        {
            Console.WriteLine("Request dialog: " + title + " | " + message);
            if (IsLoggedIn)
            {
                JsonArray friends = new JsonArray((account["friends"] as JsonArray ?? new JsonArray()).Select(f => (JsonNode)f["id"]?.ToString()).ToArray());
                callback?.Invoke(new FBResult(new JsonObject { ["request"] = (++posts).ToString(), ["to"] = friends }.ToJsonString()));
            }
            else
            {
                callback?.Invoke(Failure("not logged in"));
            }
        }

        static FBResult Failure(string message)
        {
            return new FBResult(new JsonObject { ["error"] = message }.ToJsonString(), message);
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        /// <summary>Objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as long or double.</summary>
        public static object Deserialize(string json)
        {
            // A null string throws here, whereas MiniJSON returns null.
            return Convert(JsonDocument.Parse(json).RootElement);
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array:
                    return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return e.GetBoolean();
                default:
                    return null;
            }
        }
    }
}
