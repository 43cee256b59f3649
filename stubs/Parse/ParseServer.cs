// Stand-in for the Parse backend itself: the server's rows in a JSON file in the server folder, and the device's cached session.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Parse {
	/// <summary>
	/// The "server": one JSON file, parse_server.json, in the folder named by GAME_SERVER_DIR (default
	/// ".server"). It is read again at every operation and written at every save, under an exclusive
	/// file lock, so processes sharing the folder see each other's rows. Layout:
	/// { "classes": { className: { objectId: { key: value } } }, "passwords": { userId: password },
	///   "facebook": { facebookId: userId } }. Users are the rows of class "_User".
	/// The device folder (GAME_DEVICE_DIR, default ".device") keeps the current user's session.
	/// </summary>
	internal static class ParseServer {
		internal const string UserClass = "_User";
		const string ServerFile = "parse_server.json";
		const string SessionFile = "parse_current_user.json";

		/// <summary>Set only by a test: queries' finds and first rows and Facebook links then get no answer, as when the
		/// network is down, and end cancelled when their token is cancelled.</summary>
		internal static bool unreachable;

		internal static Task<T> NoAnswer<T>(CancellationToken cancellationToken) {
			var answer = new TaskCompletionSource<T>();
			cancellationToken.Register(() => answer.TrySetCanceled(cancellationToken));
			return answer.Task;
		}

		static string Folder(string variable, string fallback) {
			string dir = Environment.GetEnvironmentVariable(variable);
			return string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), fallback) : dir;
		}

		internal static string ServerPath => Path.Combine(Folder("GAME_SERVER_DIR", ".server"), ServerFile);
		internal static string SessionPath => Path.Combine(Folder("GAME_DEVICE_DIR", ".device"), SessionFile);

		internal static JObject Read() {
			string path = ServerPath;
			if (!File.Exists(path)) {
				return Empty();
			}
			using (var stream = Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
				return LoadDb(new StreamReader(stream).ReadToEnd());
			}
		}

		/// <summary>Reads the rows, lets change alter them and writes them back, holding the file the whole time.
		/// Nothing is written when change throws.</summary>
		internal static void Update(Action<JObject> change) {
			string path = ServerPath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var stream = Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)) {
				string text = new StreamReader(stream).ReadToEnd();
				JObject db = text.Trim().Length == 0 ? Empty() : LoadDb(text);
				change(db);
				stream.SetLength(0);
				var writer = new StreamWriter(stream);
				writer.Write(db.ToString(Formatting.Indented));
				writer.Flush();
			}
		}

		static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) {
			// Another process may hold the file for a moment; wait for it rather than fail.
			for (int attempt = 0; ; attempt++) {
				try {
					return new FileStream(path, mode, access, share);
				} catch (IOException) when (attempt < 250 && !(mode == FileMode.Open && !File.Exists(path))) {
					Thread.Sleep(20);
				}
			}
		}

		/// <summary>Parses JSON text, leaving date-like strings as strings.</summary>
		internal static JObject ParseText(string text) {
			var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
			return JObject.Load(reader);
		}

		static JObject LoadDb(string text) {
			var db = ParseText(text);
			foreach (string part in new[] { "classes", "passwords", "facebook" }) {
				if (!(db[part] is JObject)) {
					db[part] = new JObject();
				}
			}
			return db;
		}

		static JObject Empty() => LoadDb("{}");

		internal static JObject Table(JObject db, string className) {
			var classes = (JObject)db["classes"];
			if (!(classes[className] is JObject table)) {
				table = new JObject();
				classes[className] = table;
			}
			return table;
		}

		internal static JObject Passwords(JObject db) => (JObject)db["passwords"];
		internal static JObject FacebookLinks(JObject db) => (JObject)db["facebook"];

		internal static JObject Row(JObject db, string className, string objectId) =>
			objectId == null ? null : Table(db, className)[objectId] as JObject;

		static readonly Random random = new Random();
		const string IdChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		internal static string RandomString(int length) {
			lock (random) {
				return new string(Enumerable.Range(0, length).Select(_ => IdChars[random.Next(IdChars.Length)]).ToArray());
			}
		}

		/// <summary>A ten-character id, like the real server's, not yet used in the table.</summary>
		internal static string NewObjectId(JObject table) {
			string id;
			do {
				id = RandomString(10);
			} while (table[id] != null);
			return id;
		}

		// The device's session: { "objectId": id, "fields": { key: value } }.

		internal static ParseUser LoadSession() {
			string path = SessionPath;
			if (!File.Exists(path)) {
				return null;
			}
			JObject session = ParseText(File.ReadAllText(path));
			string id = (string)session["objectId"];
			return id == null ? null : (ParseUser)ParseObject.FromRow(UserClass, id, session["fields"] as JObject ?? new JObject());
		}

		internal static void StoreSession(ParseUser user) {
			string path = SessionPath;
			if (user == null) {
				if (File.Exists(path)) {
					File.Delete(path);
				}
				return;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var session = new JObject { ["objectId"] = user.ObjectId, ["fields"] = user.EncodeFields() };
			File.WriteAllText(path, session.ToString(Formatting.Indented));
		}
	}
}
