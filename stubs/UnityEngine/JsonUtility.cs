// Stand-in for the Unity engine's JsonUtility, on Newtonsoft.Json: like Unity it writes and reads fields
// only (public ones and [SerializeField] ones, base class first), byte arrays as arrays of numbers, and
// never null: as Unity, a null string is written "", a null array [] and a null [Serializable] object
// as a new one.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// This resolver shapes only types whose contract is built from members. In this stub a
        /// Dictionary field still goes through Newtonsoft's own dictionary handling and is written
        /// as a JSON object, unlike Unity, which does not serialize Dictionary fields.
        /// </summary>
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var members = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    members.InsertRange(0, Array.FindAll(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        Object.IsSerialized));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                var type = property.PropertyType;
                if (type.IsArray || type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null || type == typeof(string))
                    property.ValueProvider = new NeverNull(property.ValueProvider, type);
                return property;
            }
        }

        class NeverNull : IValueProvider
        {
            readonly IValueProvider inner;
            readonly Type type;

            public NeverNull(IValueProvider inner, Type type) { this.inner = inner; this.type = type; }

            public object GetValue(object target) => inner.GetValue(target)
                ?? (type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));

            public void SetValue(object target, object value) => inner.SetValue(target, value);
        }

        class BytesAsNumbers : JsonConverter<byte[]>
        {
            public override void WriteJson(JsonWriter writer, byte[] value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                foreach (var b in value) writer.WriteValue(b);
                writer.WriteEndArray();
            }

            public override byte[] ReadJson(JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.Null ? null
                : reader.TokenType == JsonToken.String ? Convert.FromBase64String((string)reader.Value)
                : serializer.Deserialize<List<byte>>(reader).ToArray();
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new BytesAsNumbers() },
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}
