// Stand-in for the Parse SDK's ParseUser: a row of the "_User" class, with sign-up, log-in and the device's current user.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse {
	public class ParseUser : ParseObject {
		static ParseUser current;
		static bool currentLoaded;

		string password;

		public ParseUser() : base(ParseServer.UserClass) {
		}

		public string Username {
			get => ContainsKey("username") ? Get<string>("username") : null;
			set => this["username"] = value;
		}

		public string Password {
			set => password = value;
		}

		/// <summary>The signed-in user, kept in the device folder so that a later start finds it again.</summary>
		public static ParseUser CurrentUser {
			get {
				if (!currentLoaded) {
					current = ParseServer.LoadSession();
					currentLoaded = true;
				}
				return current;
			}
		}

		public static ParseQuery<ParseUser> Query => new ParseQuery<ParseUser>(ParseServer.UserClass);

		/// <summary>
		/// The token is ignored and the row is written before the method returns, unlike the Parse
		/// SDK, which signs up over the network and honors cancellation.
		/// </summary>
		public Task SignUpAsync(CancellationToken cancellationToken) {
			try {
				if (string.IsNullOrEmpty(Username)) {
					throw new InvalidOperationException("Cannot sign up user with an empty name.");
				}
				if (string.IsNullOrEmpty(password)) {
					throw new InvalidOperationException("Cannot sign up user with an empty password.");
				}
				if (ObjectId != null) {
					throw new InvalidOperationException("Cannot sign up a user that already exists.");
				}
				ParseServer.Update(db => {
					if (FindByUsername(db, Username) != null) {
						throw new InvalidOperationException("Account already exists for this username.");
					}
					WriteInto(db);
					ParseServer.Passwords(db)[ObjectId] = password;
				});
				BecomeCurrent(this);
				return Task.CompletedTask;
			} catch (Exception e) {
				return Task.FromException(e);
			}
		}

		public static Task<ParseUser> LogInAsync(string username, string password, CancellationToken cancellationToken) {
			JObject db = ParseServer.Read();
			JProperty row = FindByUsername(db, username);
			// A wrong name or password fails here with InvalidOperationException, while the Parse
			// SDK reports a ParseException.
			if (row == null || password == null || (string)ParseServer.Passwords(db)[row.Name] != password) {
				return Task.FromException<ParseUser>(new InvalidOperationException("Invalid username/password."));
			}
			var user = (ParseUser)FromRow(ParseServer.UserClass, row.Name, (JObject)row.Value);
			BecomeCurrent(user);
			return Task.FromResult(user);
		}

		public static void LogOut() {
			BecomeCurrent(null);
		}

		internal override void Save() {
			base.Save();
			if (this == CurrentUser) {
				ParseServer.StoreSession(this);
			}
		}

		internal static void BecomeCurrent(ParseUser user) {
			current = user;
			currentLoaded = true;
			ParseServer.StoreSession(user);
		}

		static JProperty FindByUsername(JObject db, string username) =>
			ParseServer.Table(db, ParseServer.UserClass).Properties().FirstOrDefault(p => (string)p.Value["username"] == username);
	}
}
