// Replacement for Boomlagoon JSON, over System.Text.Json: objects, arrays and values read with the
// accessors the game uses; Parse gives null on text that is not a JSON object; ToString writes JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Boomlagoon.JSON {
	public enum JSONValueType { String, Number, Object, Array, Boolean, Null }

	public class JSONValue {
		public JSONValueType Type { get; private set; }
		public string Str { get; private set; }
		public double Number { get; private set; }
		public JSONObject Obj { get; private set; }
		public JSONArray Array { get; private set; }
		public bool Boolean { get; private set; }
		public int Int { get { return (int)Number; } }

		public JSONValue(string value) { Type = value == null ? JSONValueType.Null : JSONValueType.String; Str = value; }
		public JSONValue(double value) { Type = JSONValueType.Number; Number = value; }
		public JSONValue(bool value) { Type = JSONValueType.Boolean; Boolean = value; }
		public JSONValue(JSONObject value) { Type = value == null ? JSONValueType.Null : JSONValueType.Object; Obj = value; }
		public JSONValue(JSONArray value) { Type = value == null ? JSONValueType.Null : JSONValueType.Array; Array = value; }

		public static implicit operator JSONValue(string value) { return new JSONValue(value); }
		public static implicit operator JSONValue(double value) { return new JSONValue(value); }
		public static implicit operator JSONValue(bool value) { return new JSONValue(value); }
		public static implicit operator JSONValue(JSONObject value) { return new JSONValue(value); }
		public static implicit operator JSONValue(JSONArray value) { return new JSONValue(value); }

		internal static JSONValue From(JsonNode node) {
			if (node == null) return new JSONValue((string)null);
			if (node is JsonObject) return new JSONValue(JSONObject.From((JsonObject)node));
			if (node is JsonArray) return new JSONValue(new JSONArray(((JsonArray)node).Select(From)));
			JsonValue v = (JsonValue)node;
			switch (v.GetValueKind()) {
				case JsonValueKind.String: return new JSONValue(v.GetValue<string>());
				case JsonValueKind.Number: return new JSONValue(v.GetValue<double>());
				case JsonValueKind.True: return new JSONValue(true);
				case JsonValueKind.False: return new JSONValue(false);
				default: return new JSONValue((string)null);
			}
		}

		internal JsonNode ToNode() {
			switch (Type) {
				case JSONValueType.String: return JsonValue.Create(Str);
				case JSONValueType.Number: return JsonValue.Create(Number);
				case JSONValueType.Boolean: return JsonValue.Create(Boolean);
				case JSONValueType.Object: return Obj.ToNode();
				case JSONValueType.Array: return new JsonArray(Array.Select(v => v.ToNode()).ToArray());
				default: return null;
			}
		}

		public override string ToString() { return ToNode() == null ? "null" : ToNode().ToJsonString(); }
	}

	public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>> {
		List<KeyValuePair<string, JSONValue>> pairs = new List<KeyValuePair<string, JSONValue>>();

		public static JSONObject Parse(string text) {
			try {
				return From(JsonNode.Parse(text) as JsonObject);
			} catch (Exception) {
				return null;
			}
		}

		internal static JSONObject From(JsonObject node) {
			if (node == null) return null;
			JSONObject obj = new JSONObject();
			foreach (var pair in node) obj.Add(pair.Key, JSONValue.From(pair.Value));
			return obj;
		}

		public void Add(string key, JSONValue value) {
			pairs.RemoveAll(p => p.Key == key);
			pairs.Add(new KeyValuePair<string, JSONValue>(key, value));
		}

		public bool ContainsKey(string key) { return pairs.Any(p => p.Key == key); }

		JSONValue Get(string key) {
			foreach (var pair in pairs) {
				if (pair.Key == key) return pair.Value;
			}
			return null;
		}

		/// <summary>
		/// A missing key gives null in this stub; Boomlagoon JSON logs an error and gives an empty
		/// string.
		/// </summary>
		public string GetString(string key) { JSONValue v = Get(key); return v == null ? null : v.Str; }
		/// <summary>
		/// A missing key gives 0 in this stub; Boomlagoon JSON logs an error and gives NaN, so a
		/// double.IsNaN check never fires here.
		/// </summary>
		public double GetNumber(string key) { JSONValue v = Get(key); return v == null ? 0 : v.Number; }
		public int GetInt(string key) { return (int)GetNumber(key); }
		public float GetFloat(string key) { return (float)GetNumber(key); }
		public bool GetBoolean(string key) { JSONValue v = Get(key); return v != null && v.Boolean; }
		public JSONObject GetObject(string key) { JSONValue v = Get(key); return v == null ? null : v.Obj; }
		public JSONArray GetArray(string key) { JSONValue v = Get(key); return v == null ? null : v.Array; }

		internal JsonObject ToNode() {
			JsonObject node = new JsonObject();
			foreach (var pair in pairs) node[pair.Key] = pair.Value.ToNode();
			return node;
		}

		public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator() { return pairs.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public override string ToString() { return ToNode().ToJsonString(); }
	}

	public class JSONArray : IEnumerable<JSONValue> {
		List<JSONValue> values;

		public JSONArray() { values = new List<JSONValue>(); }
		internal JSONArray(IEnumerable<JSONValue> values) { this.values = values.ToList(); }

		public void Add(JSONValue value) { values.Add(value); }
		public JSONValue this[int index] { get { return values[index]; } }
		public int Length { get { return values.Count; } }
		public int[] ToIntArray() { return values.Select(v => v.Int).ToArray(); }

		public IEnumerator<JSONValue> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public override string ToString() { return new JSONValue(this).ToString(); }
	}
}
