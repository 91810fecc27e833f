// Stand-in for the MsgPack library's ObjectPacker (MsgPack.ObjectPacker): Pack and Unpack<T> round-trip
// every field of a packet struct, private ones included. The fields are walked here; System.Text.Json
// does the encoding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;

namespace MsgPack
{
	public class ObjectPacker
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public byte[] Pack(object o)
		{
			JsonNode node = ToNode(o);
			// Writes UTF-8 JSON text, with object keys of the form "DeclaringType.FieldName" and
			// non-finite floats stored as strings. The MessagePack library writes binary
			// MessagePack instead, so bytes from this stub and from the library cannot be swapped.
			return Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString());
		}

		public T Unpack<T>(byte[] buf)
		{
			return (T)FromNode(JsonNode.Parse(buf), typeof(T));
		}

		private static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
					yield return f;
		}

		private static JsonNode ToNode(object v)
		{
			if (v == null) return null;
			Type type = v.GetType();
			if (v is string) return JsonValue.Create((string)v);
			if (v is bool) return JsonValue.Create((bool)v);
			if (v is Guid) return JsonValue.Create(v.ToString());
			if (v is byte[]) return JsonValue.Create(Convert.ToBase64String((byte[])v));
			if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
			if (v is float || v is double)
			{
				double d = Convert.ToDouble(v);
				return double.IsFinite(d) ? JsonValue.Create(d) : JsonValue.Create(d.ToString("R", CultureInfo.InvariantCulture));
			}
			if (type.IsPrimitive || v is decimal) return JsonValue.Create(Convert.ToDecimal(v));
			if (v is Array)
			{
				JsonArray array = new JsonArray();
				foreach (object e in (Array)v) array.Add(ToNode(e));
				return array;
			}
			JsonObject obj = new JsonObject();
			foreach (FieldInfo f in AllFields(type)) obj[f.DeclaringType.Name + "." + f.Name] = ToNode(f.GetValue(v));
			return obj;
		}

		private static object FromNode(JsonNode node, Type type)
		{
			if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return node.GetValue<string>();
			if (type == typeof(bool)) return node.GetValue<bool>();
			if (type == typeof(Guid)) return Guid.Parse(node.GetValue<string>());
			if (type == typeof(byte[])) return Convert.FromBase64String(node.GetValue<string>());
			if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
			if (type == typeof(float) || type == typeof(double))
			{
				JsonValue value = node.AsValue();
				string s;
				double d = value.TryGetValue(out s) ? double.Parse(s, CultureInfo.InvariantCulture) : value.GetValue<double>();
				return Convert.ChangeType(d, type);
			}
			if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(node.GetValue<decimal>(), type);
			if (type.IsArray)
			{
				JsonArray array = node.AsArray();
				Array result = Array.CreateInstance(type.GetElementType(), array.Count);
				for (int i = 0; i < array.Count; i++) result.SetValue(FromNode(array[i], type.GetElementType()), i);
				return result;
			}
			object o = RuntimeHelpers.GetUninitializedObject(type);
			JsonObject obj = node.AsObject();
			foreach (FieldInfo f in AllFields(type))
			{
				JsonNode field;
				if (obj.TryGetPropertyValue(f.DeclaringType.Name + "." + f.Name, out field)) f.SetValue(o, FromNode(field, f.FieldType));
			}
			return o;
		}
	}
}
