// Stand-in for the Parse SDK's ParseQuery<T>: an immutable query over one class's rows on the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseQuery<T> where T : ParseObject {
		// As the real server does, a find without a limit returns at most 100 rows.
		const int DefaultLimit = 100;

		readonly string className;
		readonly List<Func<ParseObject, bool>> constraints;
		readonly List<(string key, bool descending)> order;
		readonly int? limit;

		internal ParseQuery(string className) : this(className, new List<Func<ParseObject, bool>>(), new List<(string, bool)>(), null) {
		}

		ParseQuery(string className, List<Func<ParseObject, bool>> constraints, List<(string, bool)> order, int? limit) {
			this.className = className;
			this.constraints = constraints;
			this.order = order;
			this.limit = limit;
		}

		ParseQuery<T> Where(string key, Func<bool, object, bool> test) {
			var more = new List<Func<ParseObject, bool>>(constraints) { row => test(row.TryGetRaw(key, out object value), value) };
			return new ParseQuery<T>(className, more, order, limit);
		}

		public ParseQuery<T> WhereEqualTo(string key, object value) {
			object wanted = ParseValues.Normalize(value);
			return Where(key, (present, actual) => present && ParseValues.Same(actual, wanted));
		}

		public ParseQuery<T> WhereNotEqualTo(string key, object value) {
			object unwanted = ParseValues.Normalize(value);
			return Where(key, (present, actual) => !present || !ParseValues.Same(actual, unwanted));
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values) {
			List<object> wanted = values.Select(v => ParseValues.Normalize(v)).ToList();
			return Where(key, (present, actual) => present && wanted.Any(w => ParseValues.Same(actual, w)));
		}

		public ParseQuery<T> WhereGreaterThan(string key, object value) => WhereCompared(key, value, c => c > 0);

		public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) => WhereCompared(key, value, c => c >= 0);

		public ParseQuery<T> WhereLessThan(string key, object value) => WhereCompared(key, value, c => c < 0);

		ParseQuery<T> WhereCompared(string key, object value, Func<int, bool> accept) {
			object bound = ParseValues.Normalize(value);
			return Where(key, (present, actual) => {
				int? comparison = actual == null || bound == null ? null : ParseValues.Compare(actual, bound);
				return present && comparison.HasValue && accept(comparison.Value);
			});
		}

		public ParseQuery<T> OrderBy(string key) => new ParseQuery<T>(className, constraints, new List<(string, bool)> { (key, false) }, limit);

		public ParseQuery<T> OrderByDescending(string key) => new ParseQuery<T>(className, constraints, new List<(string, bool)> { (key, true) }, limit);

		public ParseQuery<T> Limit(int count) => new ParseQuery<T>(className, constraints, order, count);

		/// <summary>Pointers are read from the server when used, so including them changes nothing here.</summary>
		public ParseQuery<T> Include(string key) => new ParseQuery<T>(className, constraints, order, limit);

		public Task<IEnumerable<T>> FindAsync() => FindAsync(CancellationToken.None);

		/// <summary>
		/// The token is used only when the server is unreachable; a found result returns at once,
		/// so a search is never cancelled.
		/// </summary>
		public Task<IEnumerable<T>> FindAsync(CancellationToken cancellationToken) {
			if (ParseServer.unreachable) {
				return ParseServer.NoAnswer<IEnumerable<T>>(cancellationToken);
			}
			try {
				IEnumerable<T> found = Sorted(Matching()).Take(limit ?? DefaultLimit).ToList();
				return Task.FromResult(found);
			} catch (Exception e) {
				return Task.FromException<IEnumerable<T>>(e);
			}
		}

		public Task<int> CountAsync() {
			try {
				return Task.FromResult(Matching().Count());
			} catch (Exception e) {
				return Task.FromException<int>(e);
			}
		}

		public Task<T> FirstOrDefaultAsync(CancellationToken cancellationToken) {
			if (ParseServer.unreachable) {
				return ParseServer.NoAnswer<T>(cancellationToken);
			}
			try {
				return Task.FromResult(Sorted(Matching()).FirstOrDefault());
			} catch (Exception e) {
				return Task.FromException<T>(e);
			}
		}

		/// <summary>
		/// A missing row fails with InvalidOperationException here, whereas the SDK fails with a
		/// ParseException whose code is ObjectNotFound.
		/// </summary>
		public Task<T> GetAsync(string objectId, CancellationToken cancellationToken) {
			try {
				T found = Matching().FirstOrDefault(o => o.ObjectId == objectId)
					?? throw new InvalidOperationException("Object not found: " + className + " " + objectId + ".");
				return Task.FromResult(found);
			} catch (Exception e) {
				return Task.FromException<T>(e);
			}
		}

		IEnumerable<T> Matching() {
			JObject table = ParseServer.Table(ParseServer.Read(), className);
			return table.Properties()
				.Select(p => ParseObject.FromRow(className, p.Name, (JObject)p.Value))
				.Where(o => constraints.All(c => c(o)))
				.Cast<T>()
				.ToList();
		}

		IEnumerable<T> Sorted(IEnumerable<T> rows) {
			if (order.Count == 0) {
				return rows;
			}
			// A stable sort, so rows that tie keep the server's order.
			return rows.OrderBy(row => row, Comparer<T>.Create((a, b) => {
				foreach ((string key, bool descending) in order) {
					a.TryGetRaw(key, out object x);
					b.TryGetRaw(key, out object y);
					int c = ParseValues.Compare(x, y) ?? string.CompareOrdinal(x.GetType().Name, y.GetType().Name);
					if (c != 0) {
						return descending ? -c : c;
					}
				}
				return 0;
			}));
		}
	}
}
