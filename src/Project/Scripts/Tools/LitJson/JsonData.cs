// LitJson's JsonData: one JSON value (object, array, string, number or bool); an object keeps its keys in insertion order.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	/// <summary>
	/// Tagged union: mType says which of the value fields below is meaningful. A new instance has
	/// type None until it is used as an object or array or made by a conversion.
	/// </summary>
	public class JsonData
	{
		JsonType mType;
		bool mBool;
		int mInt;
		long mLong;
		double mDouble;
		string mString;
		/// <summary>
		/// Keeps insertion order, so ToJson writes keys in the order they were added or parsed.
		/// </summary>
		OrderedDictionary<string, JsonData> mObject;
		List<JsonData> mArray;

		public bool IsArray { get { return mType == JsonType.Array; } }
		public bool IsInt { get { return mType == JsonType.Int; } }
		public bool IsLong { get { return mType == JsonType.Long; } }
		public bool IsDouble { get { return mType == JsonType.Double; } }
		public bool IsBoolean { get { return mType == JsonType.Boolean; } }

		/// <summary>
		/// Only arrays and objects have a count; a None or scalar instance throws
		/// InvalidOperationException.
		/// </summary>
		public int Count {
			get {
				if (mType == JsonType.Array) {
					return mArray.Count;
				}
				if (mType == JsonType.Object) {
					return mObject.Count;
				}
				throw new InvalidOperationException("The JsonData instance has to be initialized first");
			}
		}

		/// <summary>
		/// Reading Keys on a None instance turns it into an empty object.
		/// </summary>
		public ICollection<string> Keys {
			get { return EnsureDictionary().Keys; }
		}

		/// <summary>
		/// The getter also turns None into an object and throws KeyNotFoundException for a missing
		/// key; the setter adds or replaces.
		/// </summary>
		public JsonData this[string key] {
			get { return EnsureDictionary()[key]; }
			set { EnsureDictionary()[key] = value; }
		}

		/// <summary>
		/// Positional access also works on objects, by insertion order, e.g. index 0 is the first
		/// key added.
		/// </summary>
		public JsonData this[int index] {
			get { return mType == JsonType.Array ? mArray[index] : mObject.GetAt(index).Value; }
			set {
				if (mType == JsonType.Array) {
					mArray[index] = value;
				} else {
					mObject.SetAt(index, value);
				}
			}
		}

		/// <summary>
		/// Turns None into an array on the first Add; objects and scalars throw.
		/// </summary>
		public void Add(JsonData value)
		{
			if (mType == JsonType.None) {
				SetJsonType(JsonType.Array);
			} else if (mType != JsonType.Array) {
				throw new InvalidOperationException("Instance of JsonData is not a list");
			}
			mArray.Add(value);
		}

		public JsonType GetJsonType()
		{
			return mType;
		}

		/// <summary>
		/// Switching to Object or Array allocates a fresh empty container of that kind; setting the
		/// type it already has is a no-op that keeps the contents.
		/// </summary>
		public void SetJsonType(JsonType type)
		{
			if (mType == type) {
				return;
			}
			if (type == JsonType.Object) {
				mObject = new OrderedDictionary<string, JsonData>();
			} else if (type == JsonType.Array) {
				mArray = new List<JsonData>();
			}
			mType = type;
		}

		OrderedDictionary<string, JsonData> EnsureDictionary()
		{
			if (mType == JsonType.None) {
				SetJsonType(JsonType.Object);
			} else if (mType != JsonType.Object) {
				throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			}
			return mObject;
		}

		public static implicit operator JsonData(bool data) { return new JsonData { mType = JsonType.Boolean, mBool = data }; }
		public static implicit operator JsonData(int data) { return new JsonData { mType = JsonType.Int, mInt = data }; }
		public static implicit operator JsonData(long data) { return new JsonData { mType = JsonType.Long, mLong = data }; }
		public static implicit operator JsonData(double data) { return new JsonData { mType = JsonType.Double, mDouble = data }; }
		public static implicit operator JsonData(string data) { return new JsonData { mType = JsonType.String, mString = data }; }

		/// <summary>
		/// Casts require the exact stored type, e.g. (long) on a value parsed from 5 throws
		/// InvalidCastException, because Read stored it as Int.
		/// </summary>
		public static explicit operator bool(JsonData data) { return data.Check(JsonType.Boolean).mBool; }
		public static explicit operator int(JsonData data) { return data.Check(JsonType.Int).mInt; }
		public static explicit operator long(JsonData data) { return data.Check(JsonType.Long).mLong; }
		public static explicit operator double(JsonData data) { return data.Check(JsonType.Double).mDouble; }
		public static explicit operator string(JsonData data) { return data.Check(JsonType.String).mString; }

		JsonData Check(JsonType type)
		{
			if (mType != type) {
				throw new InvalidCastException("Instance of JsonData doesn't hold a " + type);
			}
			return this;
		}

		/// <summary>
		/// Containers print a fixed label, not JSON; ToJson gives the serialized text.
		/// </summary>
		public override string ToString()
		{
			switch (mType) {
			case JsonType.Object: return "JsonData object";
			case JsonType.Array: return "JsonData array";
			case JsonType.String: return mString;
			case JsonType.Int: return mInt.ToString();
			case JsonType.Long: return mLong.ToString();
			case JsonType.Double: return mDouble.ToString();
			case JsonType.Boolean: return mBool.ToString();
			}
			return "Uninitialized JsonData";
		}

		public string ToJson()
		{
			// An uninitialized instance serializes to an empty string, not to null.
			if (mType == JsonType.None) {
				return string.Empty;
			}
			using (MemoryStream stream = new MemoryStream()) {
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream)) {
					Write(writer, this);
				}
				// Runs after the writer is disposed, which flushes its buffered output into the
				// stream.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, JsonData data)
		{
			// A null child or a None instance is written as JSON null.
			switch (data == null ? JsonType.None : data.mType) {
			case JsonType.Object:
				writer.WriteStartObject();
				foreach (KeyValuePair<string, JsonData> entry in data.mObject) {
					writer.WritePropertyName(entry.Key);
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
				break;
			case JsonType.Array:
				writer.WriteStartArray();
				foreach (JsonData item in data.mArray) {
					Write(writer, item);
				}
				writer.WriteEndArray();
				break;
			case JsonType.String: writer.WriteStringValue(data.mString); break;
			case JsonType.Int: writer.WriteNumberValue(data.mInt); break;
			case JsonType.Long: writer.WriteNumberValue(data.mLong); break;
			case JsonType.Double:
				// Round-trip format with invariant culture, plus a trailing .0 when the text has
				// no point or exponent, so 3.0 is written as 3.0 and reads back as Double rather
				// than Int.
				string number = data.mDouble.ToString("R", CultureInfo.InvariantCulture);
				writer.WriteRawValue(number.IndexOfAny(new char[] { '.', 'E' }) < 0 ? number + ".0" : number);
				break;
			case JsonType.Boolean: writer.WriteBooleanValue(data.mBool); break;
			default: writer.WriteNullValue(); break;
			}
		}
	}
}
