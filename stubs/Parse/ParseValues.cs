// Stand-in for the Parse SDK's value encoding: field values as they come back from the server's JSON, and Get<T>'s conversions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Parse {
	/// <summary>
	/// Field values are held as after a JSON round trip: whole numbers as long, other numbers as
	/// double, lists as List&lt;object&gt;, maps as Dictionary&lt;string, object&gt;, other objects as
	/// ParseObject (a pointer, stored as {"__type":"Pointer","className":..,"objectId":..}).
	/// </summary>
	internal static class ParseValues {
		/// <summary>The value as the server would give it back; throws for types the server cannot hold.</summary>
		internal static object Normalize(object value) {
			switch (value) {
				case null:
				case string _:
				case bool _:
				case ParseObject _:
					return value;
				case float f:
					// Through its shortest text, so 0.1f comes back as 0.1 rather than 0.100000001490116.
					return double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				case double _:
					return value;
				case decimal m:
					return (double)m;
				case Enum e:
					return Convert.ToInt64(e, CultureInfo.InvariantCulture);
				case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _: case ulong _:
					return Convert.ToInt64(value, CultureInfo.InvariantCulture);
				case IDictionary map:
					var dict = new Dictionary<string, object>();
					foreach (DictionaryEntry entry in map) {
						dict[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Normalize(entry.Value);
					}
					return dict;
				case IEnumerable items:
					return items.Cast<object>().Select(Normalize).ToList();
				default:
					throw new ArgumentException("Invalid type for value: " + value.GetType());
			}
		}

		/// <summary>A normalized value as JSON. A pointer needs the object to have been saved.</summary>
		internal static JToken Encode(object value) {
			switch (value) {
				case null:
					return JValue.CreateNull();
				case ParseObject pointer:
					if (pointer.ObjectId == null) {
						throw new InvalidOperationException("A pointer to an unsaved " + pointer.ClassName + " can't be stored.");
					}
					return new JObject { ["__type"] = "Pointer", ["className"] = pointer.ClassName, ["objectId"] = pointer.ObjectId };
				case Dictionary<string, object> map:
					var obj = new JObject();
					foreach (var pair in map) {
						obj[pair.Key] = Encode(pair.Value);
					}
					return obj;
				case List<object> list:
					return new JArray(list.Select(Encode));
				default:
					return new JValue(value);
			}
		}

		internal static object Decode(JToken token) {
			switch (token.Type) {
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				case JTokenType.Integer:
					return token.Value<long>();
				case JTokenType.Float:
					return token.Value<double>();
				case JTokenType.Boolean:
					return token.Value<bool>();
				case JTokenType.Array:
					return token.Select(Decode).ToList();
				case JTokenType.Object:
					var obj = (JObject)token;
					if ((string)obj["__type"] == "Pointer") {
						return ParseObject.CreateWithoutData((string)obj["className"], (string)obj["objectId"]);
					}
					return obj.Properties().ToDictionary(p => p.Name, p => Decode(p.Value));
				default:
					return token.ToString();
			}
		}

		/// <summary>Get&lt;T&gt;'s conversion: numbers to other number types, lists to typed lists or arrays.</summary>
		internal static object ConvertTo(object value, Type type) {
			if (value == null) {
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (type.IsInstanceOfType(value)) {
				return value;
			}
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if ((value is long || value is double) && IsNumber(target)) {
				return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			}
			if (value is long whole && target.IsEnum) {
				return Enum.ToObject(target, whole);
			}
			if (value is List<object> list) {
				Type element = target.IsArray ? target.GetElementType() : ListElement(target);
				if (element != null) {
					var typed = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
					foreach (object item in list) {
						typed.Add(ConvertTo(item, element));
					}
					if (target.IsArray) {
						Array array = Array.CreateInstance(element, typed.Count);
						typed.CopyTo(array, 0);
						return array;
					}
					return typed;
				}
			}
			throw new InvalidCastException("Can't convert a " + value.GetType().Name + " to " + type.Name + ".");
		}

		static bool IsNumber(Type type) =>
			type == typeof(int) || type == typeof(long) || type == typeof(float) || type == typeof(double) ||
			type == typeof(short) || type == typeof(byte) || type == typeof(uint) || type == typeof(ulong) ||
			type == typeof(ushort) || type == typeof(sbyte) || type == typeof(decimal);

		static Type ListElement(Type type) {
			if (!type.IsGenericType) {
				return null;
			}
			Type definition = type.GetGenericTypeDefinition();
			bool listLike = definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>) ||
				definition == typeof(IEnumerable<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>);
			return listLike ? type.GetGenericArguments()[0] : null;
		}

		// Comparison for query constraints and ordering: pointers by class and id, numbers by value.

		internal static bool Same(object a, object b) => Equals(Key(a), Key(b));

		static object Key(object value) {
			switch (value) {
				case ParseObject pointer: return pointer.ClassName + "/" + pointer.ObjectId;
				case long whole: return (double)whole;
				default: return value;
			}
		}

		/// <summary>Orders values of one kind; null (or a missing field) comes first. Null when the kinds differ.</summary>
		internal static int? Compare(object a, object b) {
			if (a == null || b == null) {
				return a == null ? (b == null ? 0 : -1) : 1;
			}
			object x = Key(a), y = Key(b);
			if (x is double dx && y is double dy) {
				return dx.CompareTo(dy);
			}
			if (x is string sx && y is string sy) {
				return string.CompareOrdinal(sx, sy);
			}
			if (x is bool bx && y is bool by) {
				return bx.CompareTo(by);
			}
			return null;
		}
	}
}
