// Stand-in for the Parse SDK's ParseExtensions: FetchAsync, which re-reads an object's row from the server.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Parse {
	public static class ParseExtensions {
		public static Task<T> FetchAsync<T>(this T obj, CancellationToken cancellationToken) where T : ParseObject {
			try {
				obj.Fetch();
				if (obj is ParseUser user && user == ParseUser.CurrentUser) {
					ParseServer.StoreSession(user);
				}
				return Task.FromResult(obj);
			} catch (Exception e) {
				return Task.FromException<T>(e);
			}
		}
	}
}
