// Stand-in of the Facebook Unity SDK (Facebook.Unity), a sign-in service: no network and no real auth.
// The account (user, friends, app requests) is a JSON file: FACEBOOK_FILE, default Facebook/Facebook.json beside the assembly.
// Login signs in as the file's user; app requests sent are added to the file, deleted ones removed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public enum HttpMethod { GET, DELETE }

	public interface IResult
	{
		IDictionary<string, object> ResultDictionary { get; }
	}
	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { Texture2D Texture { get; } }

	class Result : ILoginResult, IGraphResult
	{
		public IDictionary<string, object> ResultDictionary { get; set; }
		public Texture2D Texture { get; set; }
	}

	public static class FB
	{
		public static bool IsLoggedIn { get; private set; }

		static string DataFile
		{
			get { return Environment.GetEnvironmentVariable("FACEBOOK_FILE") ?? Path.Combine(AppContext.BaseDirectory, "Facebook", "Facebook.json"); }
		}

		static Dictionary<string, object> Load() { return (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(DataFile)); }

		static Dictionary<string, object> Entry(object o) { return (Dictionary<string, object>)o; }

		public static void Init() { IsLoggedIn = false; }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			IsLoggedIn = true;
			// The permissions argument is ignored and login never fails or waits for the user,
			// whereas the SDK's login dialog can be cancelled.
			if (callback != null) callback(new Result { ResultDictionary = Entry(Load()["user"]) });
		}

		public static void LogOut() { IsLoggedIn = false; }

		// graph paths: me, me/friends, me/apprequests, {id}/picture; DELETE {request id}
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			Result result = new Result();
			Dictionary<string, object> data = Load();
			Dictionary<string, object> me = Entry(data["user"]);
			List<object> friends = (List<object>)data["friends"];
			List<object> requests = (List<object>)data["requests"];
			string[] path = query.Split('?')[0].Trim('/').Split('/');
			string id = path[0] == "me" ? (string)me["id"] : path[0];
			if (method == HttpMethod.DELETE)
			{
				bool success = requests.RemoveAll(r => (string)Entry(r)["id"] == id) > 0;
				File.WriteAllText(DataFile, Json.Serialize(data));
				result.ResultDictionary = new Dictionary<string, object> { { "success", success } };
			}
			else if (path.Length == 1)
				result.ResultDictionary = me;
			else if (path[1] == "friends")
				result.ResultDictionary = new Dictionary<string, object> { { "data", friends } };
			else if (path[1] == "apprequests")
				result.ResultDictionary = new Dictionary<string, object> { { "data", requests.Where(r => (string)Entry(r)["to"] == id).ToList() } };
			else if (path[1] == "picture")
				result.Texture = new Texture2D { name = id };
			if (callback != null) callback(result);
		}

		// with no recipients the friend selector picks every friend
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "")
		{
			Dictionary<string, object> file = Load();
			Dictionary<string, object> me = Entry(file["user"]);
			List<object> requests = (List<object>)file["requests"];
			string request = Guid.NewGuid().ToString("N");
			// filters, excludeIds, maxRecipients and title are ignored here, whereas the SDK
			// passes them to its request dialog; here no dialog appears and no callback runs.
			foreach (string id in to ?? ((List<object>)file["friends"]).Select(f => (string)Entry(f)["id"]))
				requests.Add(new Dictionary<string, object> {
					{ "id", request + "_" + id }, { "to", id }, { "from", new Dictionary<string, object> { { "id", me["id"] }, { "name", me["name"] } } },
					{ "message", message }, { "data", data } });
			File.WriteAllText(DataFile, Json.Serialize(file));
		}
	}
}
