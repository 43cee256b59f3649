// Stand-in for the Facebook SDK's FB class: sign-in as the account named in the device folder's facebook.json, and Graph API answers from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isGameShown);

public delegate void FacebookDelegate(FBResult result);

/// <summary>
/// Only GET exists here, unlike the SDK's HttpMethod, which also has POST and DELETE.
/// </summary>
public enum HttpMethod {
	GET
}

/// <summary>
/// The account is the file GAME_DEVICE_DIR/facebook.json (default folder ".device"):
/// {"id":"..","first_name":"..","last_name":"..","friends":[{"id":"..","name":".."}]}.
/// Without it, log-in is refused.
/// </summary>
public static class FB {
	static readonly Random random = new Random();
	static List<string> grantedPermissions = new List<string>();

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn { get; private set; }

	public static string UserId { get; private set; } = "";

	public static string AccessToken { get; private set; } = "";

	public static DateTime AccessTokenExpiresAt { get; private set; }

	/// <summary>
	/// The callback runs at once and onHideUnity is never called; in the SDK, initialisation
	/// completes asynchronously.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null) {
		IsInitialized = true;
		onInitComplete?.Invoke();
	}

	/// <summary>Asks for the permissions in scope (comma separated); succeeds when the device has an account.</summary>
	public static void Login(string scope, FacebookDelegate callback = null) {
		JObject me;
		string error = null;
		if (!IsInitialized) {
			error = "FB.Init() has not been called.";
		} else if ((me = ReadAccount(out error)) != null) {
			IsLoggedIn = true;
			UserId = (string)me["id"];
			AccessToken = "token-" + UserId + "-" + random.Next(100000000, 1000000000);
			AccessTokenExpiresAt = DateTime.UtcNow.AddDays(60);
			// Every permission in scope is granted, along with public_profile, whereas the real
			// login dialog lets the player decline some.
			grantedPermissions = new[] { "public_profile" }
				.Concat((scope ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)).Distinct().ToList();
			var response = new JObject {
				["is_logged_in"] = true, ["user_id"] = UserId, ["access_token"] = AccessToken,
				["access_token_expires_at"] = AccessTokenExpiresAt.ToString("o")
			};
			callback?.Invoke(new FBResult(response.ToString(Formatting.None)));
			return;
		}
		Logout();
		callback?.Invoke(new FBResult("", error));
	}

	public static void Logout() {
		IsLoggedIn = false;
		UserId = "";
		AccessToken = "";
		AccessTokenExpiresAt = default;
		grantedPermissions = new List<string>();
	}

	/// <summary>Answers Graph API reads of the signed-in account: /me and /{id} (with fields=..),
	/// /me/friends, /me/permissions and /{id}/picture (a blank texture).</summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null) {
		FBResult result = Answer(query, method);
		callback?.Invoke(result);
	}

	/// <summary>The invite dialog: prints the request and reports it sent to the named friends,
	/// or to all friends when none are named.</summary>
	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null) {
		JObject me = IsLoggedIn ? ReadAccount(out _) : null;
		if (me == null) {
			callback?.Invoke(new FBResult("", "Not logged in."));
			return;
		}
		List<string> recipients = to != null && to.Length > 0
			? to.ToList()
			: Friends(me).Select(f => (string)f["id"]).Where(id => excludeIds == null || !excludeIds.Contains(id)).ToList();
		if (maxRecipients.HasValue) {
			recipients = recipients.Take(maxRecipients.Value).ToList();
		}
		Console.WriteLine("invite dialog: " + (string.IsNullOrEmpty(title) ? "" : title + ": ") + message + " -> " + string.Join(", ", recipients));
		var response = new JObject { ["request"] = random.Next(100000000, 1000000000).ToString(), ["to"] = new JArray(recipients) };
		callback?.Invoke(new FBResult(response.ToString(Formatting.None)));
	}

	static FBResult Answer(string query, HttpMethod method) {
		if (!IsLoggedIn) {
			return new FBResult("", "Not logged in.");
		}
		JObject me = ReadAccount(out string error);
		if (me == null) {
			return new FBResult("", error);
		}
		// Anything other than a GET fails here, while the SDK sends it to the Graph API.
		if (method != HttpMethod.GET) {
			return new FBResult("", "Only reads are answered here.");
		}
		string path = query ?? "";
		string queryString = "";
		int mark = path.IndexOf('?');
		if (mark >= 0) {
			queryString = path.Substring(mark + 1);
			path = path.Substring(0, mark);
		}
		Dictionary<string, string> parameters = queryString.Split('&').Where(p => p.Length > 0)
			.Select(p => p.Split(new[] { '=' }, 2))
			.ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
		string[] segments = path.Trim('/').Split('/');
		string id = segments[0] == "me" ? (string)me["id"] : segments[0];
		JObject node = Node(me, id);
		if (node == null) {
			return new FBResult("", "Unsupported get request. Object with ID '" + id + "' does not exist.");
		}
		string edge = segments.Length > 1 ? segments[1] : null;
		bool isMe = id == (string)me["id"];
		switch (edge) {
			case null:
				parameters.TryGetValue("fields", out string fields);
				return new FBResult(Select(me, node, fields).ToString(Formatting.None));
			case "friends" when isMe:
				parameters.TryGetValue("fields", out string friendFields);
				return new FBResult(FriendList(me, friendFields, null).ToString(Formatting.None));
			case "permissions" when isMe:
				var granted = grantedPermissions.Select(p => new JObject { ["permission"] = p, ["status"] = "granted" });
				return new FBResult(new JObject { ["data"] = new JArray(granted) }.ToString(Formatting.None));
			case "picture":
				int width = Size(parameters, "width"), height = Size(parameters, "height");
				return new FBResult("", null, new UnityEngine.Texture2D(width, height));
			default:
				return new FBResult("", "Unsupported get request: " + path);
		}
	}

	static int Size(Dictionary<string, string> parameters, string name) =>
		parameters.TryGetValue(name, out string text) && int.TryParse(text, out int size) && size > 0 ? size : 50;

	/// <summary>The account or one of its friends, with id, name, first_name and last_name.</summary>
	static JObject Node(JObject me, string id) {
		if (id == (string)me["id"]) {
			string first = (string)me["first_name"] ?? "", last = (string)me["last_name"] ?? "";
			return new JObject { ["id"] = id, ["name"] = (first + " " + last).Trim(), ["first_name"] = first, ["last_name"] = last };
		}
		JObject friend = Friends(me).FirstOrDefault(f => (string)f["id"] == id);
		if (friend == null) {
			return null;
		}
		string name = (string)friend["name"] ?? "";
		int space = name.IndexOf(' ');
		return new JObject {
			["id"] = id, ["name"] = name,
			["first_name"] = space < 0 ? name : name.Substring(0, space),
			["last_name"] = space < 0 ? "" : name.Substring(space + 1)
		};
	}

	static IEnumerable<JObject> Friends(JObject me) => (me["friends"] as JArray ?? new JArray()).OfType<JObject>();

	/// <summary>The node's requested fields, e.g. "id,first_name,friends.limit(10).fields(id,name)" or "friends{id,name}".
	/// Without fields, id and name, as the Graph API gives.</summary>
	static JObject Select(JObject me, JObject node, string fields) {
		var result = new JObject();
		foreach (string field in SplitTopLevel(string.IsNullOrEmpty(fields) ? "id,name" : fields)) {
			string name = Regex.Match(field, @"^[^.{(]*").Value.Trim();
			if (name == "friends" && (string)node["id"] == (string)me["id"]) {
				Match sub = Regex.Match(field, @"\.fields\((.*)\)|\{(.*)\}");
				Match limit = Regex.Match(field, @"\.limit\((\d+)\)");
				string subFields = sub.Success ? (sub.Groups[1].Success ? sub.Groups[1].Value : sub.Groups[2].Value) : null;
				result["friends"] = FriendList(me, subFields, limit.Success ? int.Parse(limit.Groups[1].Value) : (int?)null);
			} else if (node[name] != null) {
				result[name] = node[name];
			}
		}
		if (result["id"] == null) {
			result["id"] = node["id"];
		}
		return result;
	}

	static JObject FriendList(JObject me, string fields, int? limit) {
		IEnumerable<JObject> friends = Friends(me).Select(f => Select(me, Node(me, (string)f["id"]), fields));
		if (limit.HasValue) {
			friends = friends.Take(limit.Value);
		}
		return new JObject { ["data"] = new JArray(friends) };
	}

	static IEnumerable<string> SplitTopLevel(string fields) {
		int depth = 0, start = 0;
		for (int i = 0; i <= fields.Length; i++) {
			char c = i < fields.Length ? fields[i] : ',';
			if (c == '(' || c == '{') depth++;
			else if (c == ')' || c == '}') depth--;
			else if (c == ',' && depth == 0) {
				string part = fields.Substring(start, i - start).Trim();
				if (part.Length > 0) yield return part;
				start = i + 1;
			}
		}
	}

	static JObject ReadAccount(out string error) {
		string dir = Environment.GetEnvironmentVariable("GAME_DEVICE_DIR");
		string path = Path.Combine(string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), ".device") : dir, "facebook.json");
		error = null;
		if (!File.Exists(path)) {
			error = "No Facebook account on this device (" + path + ").";
			return null;
		}
		try {
			var account = JObject.Parse(File.ReadAllText(path));
			if (string.IsNullOrEmpty((string)account["id"])) {
				error = "facebook.json names no id.";
				return null;
			}
			return account;
		} catch (JsonException e) {
			error = "facebook.json is not valid: " + e.Message;
			return null;
		}
	}
}

/// <summary>The answer to a Facebook call: the response text, an error, or a picture.</summary>
public class FBResult {
	internal FBResult(string text, string error = null, UnityEngine.Texture2D texture = null) {
		Text = text;
		Error = error;
		Texture = texture;
	}

	public string Text { get; }

	public string Error { get; }

	public UnityEngine.Texture2D Texture { get; }
}
