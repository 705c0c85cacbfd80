using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Core.Common
{
	public static class JObjectExtensions
	{
		/// <summary>
		/// Reads a dotted path such as "info.completed"; a missing or null value gives default(T).
		/// </summary>
		public static T GetValue<T>(this JObject jObject, string path)
		{
			var token = jObject.SelectToken(path);
			if (token == null || token.Type == JTokenType.Null)
				return default(T);
			return token.ToObject<T>();
		}

		/// <summary>
		/// Sets the property, adding it when missing.
		/// </summary>
		public static bool TrySetValue(this JObject jObject, string key, object value)
		{
			jObject[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
			return true;
		}

		/// <summary>
		/// Top-level values as plain .NET values; nested objects and arrays stay tokens.
		/// </summary>
		public static Dictionary<string, object> ToDictionary(this JObject jObject)
		{
			return jObject.Properties().ToDictionary(p => p.Name,
				p => p.Value is JValue ? ((JValue)p.Value).Value : (object)p.Value);
		}

		public static JObject ToJObject(this ObservableDictionary<string, object> dictionary)
		{
			var jObject = new JObject();
			foreach (var item in dictionary)
				jObject[item.Key] = item.Value == null ? JValue.CreateNull() : JToken.FromObject(item.Value);
			return jObject;
		}
	}
}
