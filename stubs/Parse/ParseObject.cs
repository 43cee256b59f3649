// Stand-in for the Parse SDK's ParseObject: one row of a class on the server, with its fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseObject {
		readonly Dictionary<string, object> fields = new Dictionary<string, object>();
		// Keys set here since the last save or fetch; saving sends only these.
		readonly HashSet<string> dirtyKeys = new HashSet<string>();
		// A pointer read from a row, or CreateWithoutData: only class and id are known until a field is read.
		bool hollow;

		public ParseObject(string className) {
			if (string.IsNullOrEmpty(className)) {
				throw new ArgumentException("A ParseObject needs a class name.");
			}
			ClassName = className;
		}

		public string ClassName { get; }

		public string ObjectId { get; internal set; }

		public object this[string key] {
			get {
				Resolve();
				if (!fields.TryGetValue(key, out object value)) {
					throw new KeyNotFoundException("The given key '" + key + "' was not present in the ParseObject.");
				}
				return value;
			}
			set {
				fields[key] = ParseValues.Normalize(value);
				dirtyKeys.Add(key);
			}
		}

		public T Get<T>(string key) => (T)ParseValues.ConvertTo(this[key], typeof(T));

		public bool ContainsKey(string key) {
			Resolve();
			return fields.ContainsKey(key);
		}

		public static ParseObject CreateWithoutData(string className, string objectId) {
			ParseObject obj = Create(className);
			obj.ObjectId = objectId;
			obj.hollow = true;
			return obj;
		}

		public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);

		public Task SaveAsync(CancellationToken cancellationToken) {
			try {
				Save();
				return Task.CompletedTask;
			} catch (Exception e) {
				return Task.FromException(e);
			}
		}

		public static Task SaveAllAsync<T>(IEnumerable<T> objects, CancellationToken cancellationToken) where T : ParseObject {
			try {
				foreach (T obj in objects.ToList()) {
					obj.Save();
				}
				return Task.CompletedTask;
			} catch (Exception e) {
				return Task.FromException(e);
			}
		}

		internal virtual void Save() {
			if (ObjectId == null && this is ParseUser) {
				throw new InvalidOperationException("A user must be signed up before it is saved.");
			}
			// Objects this one points to are saved first, so that the pointers have ids.
			foreach (ParseObject child in Pointers(fields.Values).Where(p => p.ObjectId == null && p != this).ToList()) {
				child.Save();
			}
			ParseServer.Update(db => WriteInto(db));
		}

		/// <summary>Writes the changed fields into this object's row, making the row (and id) if the object is new.</summary>
		internal void WriteInto(JObject db) {
			JObject table = ParseServer.Table(db, ClassName);
			JObject row;
			if (ObjectId == null) {
				row = new JObject();
				string id = ParseServer.NewObjectId(table);
				table[id] = row;
				ObjectId = id;
			} else {
				row = table[ObjectId] as JObject ?? throw new InvalidOperationException("Object not found: " + ClassName + " " + ObjectId + ".");
			}
			foreach (string key in dirtyKeys) {
				row[key] = ParseValues.Encode(fields[key]);
			}
			dirtyKeys.Clear();
		}

		/// <summary>Re-reads the row from the server; fields changed here and not yet saved are kept.</summary>
		internal void Fetch() {
			JObject row = ParseServer.Row(ParseServer.Read(), ClassName, ObjectId)
				?? throw new InvalidOperationException("Object not found: " + ClassName + " " + ObjectId + ".");
			Fill(row);
		}

		void Resolve() {
			if (hollow) {
				JObject row = ParseServer.Row(ParseServer.Read(), ClassName, ObjectId);
				if (row != null) {
					Fill(row);
				}
				hollow = false;
			}
		}

		void Fill(JObject row) {
			foreach (string key in fields.Keys.Where(k => !dirtyKeys.Contains(k)).ToList()) {
				fields.Remove(key);
			}
			foreach (JProperty property in row.Properties()) {
				if (!dirtyKeys.Contains(property.Name)) {
					fields[property.Name] = ParseValues.Decode(property.Value);
				}
			}
			hollow = false;
		}

		internal JObject EncodeFields() => new JObject(fields.Select(p => new JProperty(p.Key, ParseValues.Encode(p.Value))));

		/// <summary>The field values read raw, for query constraints (no fetch, no exception).</summary>
		internal bool TryGetRaw(string key, out object value) => fields.TryGetValue(key, out value);

		internal static ParseObject Create(string className) =>
			className == ParseServer.UserClass ? new ParseUser() : new ParseObject(className);

		internal static ParseObject FromRow(string className, string objectId, JObject row) {
			ParseObject obj = Create(className);
			obj.ObjectId = objectId;
			obj.Fill(row);
			return obj;
		}

		static IEnumerable<ParseObject> Pointers(IEnumerable<object> values) {
			foreach (object value in values) {
				switch (value) {
					case ParseObject pointer:
						yield return pointer;
						break;
					case List<object> list:
						foreach (ParseObject p in Pointers(list)) yield return p;
						break;
					case Dictionary<string, object> map:
						foreach (ParseObject p in Pointers(map.Values)) yield return p;
						break;
				}
			}
		}
	}
}
