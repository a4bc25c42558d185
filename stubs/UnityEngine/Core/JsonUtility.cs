// Stand-in for the Unity engine: JsonUtility, handing on to Newtonsoft.Json with Unity's serialised-field rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
	public static class JsonUtility {
		sealed class FieldResolver : DefaultContractResolver {
			protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				p.Ignored = false;
				return p;
			}
			protected override JsonObjectContract CreateObjectContract(Type objectType) {
				var c = base.CreateObjectContract(objectType);
				// Unity builds a class without a parameterless constructor without running any constructor.
				if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) {
					c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
					c.DefaultCreatorNonPublic = false;
				}
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType)) {
					c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return c;
			}
		}

		// A field that holds a UnityEngine.Object is written and read as {"instanceID": N}.
		sealed class ObjectReferenceConverter : JsonConverter {
			public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				writer.WriteStartObject();
				writer.WritePropertyName("instanceID");
				writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
				writer.WriteEndObject();
			}
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
				var token = JToken.Load(reader);
				if (token.Type != JTokenType.Object) return null;
				var o = Object.FindByInstanceID(token.Value<int?>("instanceID") ?? 0);
				return objectType.IsInstanceOfType(o) ? o : null;
			}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings {
			ContractResolver = new FieldResolver(),
			Converters = { new ObjectReferenceConverter() },
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};
		static readonly JsonSerializer s_Serializer = JsonSerializer.Create(s_Settings);

		public static string ToJson(object obj) => ToJson(obj, false);
		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null) return "";
			var format = prettyPrint ? Formatting.Indented : Formatting.None;
			if (obj is not Object) return JsonConvert.SerializeObject(obj, format, s_Settings);
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			var root = new JObject();
			foreach (var f in Engine.SerializedFields(obj.GetType())) {
				var value = f.GetValue(obj);
				// A null field is written as JSON null here. Unity writes an empty string, an
				// empty container, a default instance or instanceID 0 instead.
				root[f.Name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, s_Serializer);
			}
			return root.ToString(format);
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
		public static object FromJson(string json, Type type) {
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			if (string.IsNullOrEmpty(json)) return null;
			return JsonConvert.DeserializeObject(json, type, s_Settings);
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite) {
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			if (objectToOverwrite is not Object) {
				JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
				return;
			}
			var root = JObject.Parse(json);
			foreach (var f in Engine.SerializedFields(objectToOverwrite.GetType())) {
				if (root.TryGetValue(f.Name, out var token)) f.SetValue(objectToOverwrite, token.ToObject(f.FieldType, s_Serializer));
			}
			(objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}
	}
}
