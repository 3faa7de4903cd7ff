// Stand-in of the Parse cloud SDK (Parse), a game's server: objects live in a local JSON file,
// PARSE_FILE (default Parse.json in the current directory), seeded from Parse/ParseSeed.json beside the assembly
// when it does not exist. Whole numbers come back from the cloud as long, as Parse's own decoder gives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiniJSON;

namespace Parse
{
	public class ParseObject
	{
		readonly Dictionary<string, object> mData;

		public ParseObject(string className) { mData = new Dictionary<string, object> { { "className", className } }; }

		ParseObject(Dictionary<string, object> data) { mData = data; }

		public object this[string key] { get { return mData[key]; } set { mData[key] = value; } }

		public bool ContainsKey(string key) { return mData.ContainsKey(key); }

		/// <summary>
		/// This is a plain cast, so Get&lt;int&gt; on a stored whole number, which is a long,
		/// throws InvalidCastException here, whereas Parse's Get&lt;T&gt; converts numeric types.
		/// </summary>
		public T Get<T>(string key) { return (T)mData[key]; }

		public Task SaveAsync()
		{
			List<object> store = Load();
			if (!mData.ContainsKey("objectId")) mData["objectId"] = Guid.NewGuid().ToString("N").Substring(0, 10);
			store.RemoveAll(o => Equals(((Dictionary<string, object>)o)["objectId"], mData["objectId"]));
			store.Add(mData);
			File.WriteAllText(FilePath, Json.Serialize(store));
			return Task.CompletedTask;
		}

		public static ParseQuery GetQuery(string className) { return new ParseQuery(className); }

		static string FilePath { get { return Environment.GetEnvironmentVariable("PARSE_FILE") ?? "Parse.json"; } }

		static List<object> Load()
		{
			if (!File.Exists(FilePath)) File.Copy(Path.Combine(AppContext.BaseDirectory, "Parse", "ParseSeed.json"), FilePath);
			return (List<object>)Json.Deserialize(File.ReadAllText(FilePath));
		}

		internal static IEnumerable<ParseObject> Find(Func<Dictionary<string, object>, bool> match)
		{
			return Load().Cast<Dictionary<string, object>>().Where(match).Select(o => new ParseObject(o)).ToList();
		}
	}

	public class ParseQuery
	{
		readonly List<Func<Dictionary<string, object>, bool>> mConditions = new List<Func<Dictionary<string, object>, bool>>();

		internal ParseQuery(string className) { WhereEqualTo("className", className); }

		public ParseQuery WhereEqualTo(string key, object value)
		{
			// Equals compares boxed types, so an int value never matches a stored long here,
			// unlike Parse, whose server compares numbers by value.
			mConditions.Add(o => o.ContainsKey(key) && Equals(o[key], value));
			return this;
		}

		public ParseQuery WhereContainedIn<T>(string key, IEnumerable<T> values)
		{
			mConditions.Add(o => o.ContainsKey(key) && values.Cast<object>().Contains(o[key]));
			return this;
		}

		public Task<IEnumerable<ParseObject>> FindAsync()
		{
			return Task.FromResult(ParseObject.Find(o => mConditions.All(c => c(o))));
		}
	}

	public static class ParsePush
	{
		public static Task SubscribeAsync(string channel) { return SetChannel(channel, true); }

		public static Task UnsubscribeAsync(string channel) { return SetChannel(channel, false); }

		// the channels of this device's installation
		static Task SetChannel(string channel, bool subscribed)
		{
			ParseObject installation = ParseObject.GetQuery("_Installation").FindAsync().Result.FirstOrDefault() ?? new ParseObject("_Installation");
			List<object> channels = installation.ContainsKey("channels") ? installation.Get<List<object>>("channels") : new List<object>();
			channels.Remove(channel);
			if (subscribed) channels.Add(channel);
			installation["channels"] = channels;
			return installation.SaveAsync();
		}
	}
}
