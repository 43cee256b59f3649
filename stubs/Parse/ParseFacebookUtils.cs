// Stand-in for the Parse SDK's ParseFacebookUtils: which Facebook id is linked to which user, kept on the server.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public static class ParseFacebookUtils {
		public static bool IsLinked(ParseUser user) {
			if (user == null || user.ObjectId == null) {
				return false;
			}
			return ParseServer.FacebookLinks(ParseServer.Read()).Properties().Any(p => (string)p.Value == user.ObjectId);
		}

		/// <summary>Links the Facebook id to the user, replacing any id the user had; fails if another user holds it.</summary>
		public static Task LinkAsync(ParseUser user, string facebookId, string accessToken, DateTime expiration, CancellationToken cancellationToken) {
			if (ParseServer.unreachable) {
				return ParseServer.NoAnswer<object>(cancellationToken);
			}
			try {
				if (user == null || user.ObjectId == null) {
					throw new InvalidOperationException("Only a saved user can be linked.");
				}
				if (string.IsNullOrEmpty(facebookId)) {
					throw new ArgumentException("A Facebook id is needed.");
				}
				ParseServer.Update(db => {
					JObject links = ParseServer.FacebookLinks(db);
					string holder = (string)links[facebookId];
					if (holder != null && holder != user.ObjectId && ParseServer.Row(db, ParseServer.UserClass, holder) != null) {
						throw new InvalidOperationException("This Facebook account is already linked to another user.");
					}
					foreach (JProperty old in links.Properties().Where(p => (string)p.Value == user.ObjectId).ToList()) {
						old.Remove();
					}
					links[facebookId] = user.ObjectId;
				});
				return Task.CompletedTask;
			} catch (Exception e) {
				return Task.FromException(e);
			}
		}

		/// <summary>Logs in the user linked to the Facebook id, or signs up a new user linked to it.</summary>
		public static Task<ParseUser> LogInAsync(string facebookId, string accessToken, DateTime expiration, CancellationToken cancellationToken) {
			try {
				if (string.IsNullOrEmpty(facebookId)) {
					throw new ArgumentException("A Facebook id is needed.");
				}
				ParseUser user = null;
				ParseServer.Update(db => {
					JObject links = ParseServer.FacebookLinks(db);
					string userId = (string)links[facebookId];
					JObject row = ParseServer.Row(db, ParseServer.UserClass, userId);
					if (row != null) {
						user = (ParseUser)ParseObject.FromRow(ParseServer.UserClass, userId, row);
						return;
					}
					// As the real server does, a new user gets a random username and no password.
					user = new ParseUser { Username = ParseServer.RandomString(25) };
					user.WriteInto(db);
					links[facebookId] = user.ObjectId;
				});
				ParseUser.BecomeCurrent(user);
				return Task.FromResult(user);
			} catch (Exception e) {
				return Task.FromException<ParseUser>(e);
			}
		}
	}
}
