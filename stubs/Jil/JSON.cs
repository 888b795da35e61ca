// Stand-in for the Jil JSON library (not served by any registry here). Only the members this
// project calls, handing on to Newtonsoft.Json. Non-public setters and parameterless constructors
// are used, so the domain's Snapshot classes round-trip.
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Jil;

public static class JSON
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        ContractResolver = new NonPublicSetterResolver(),
    };

    public static string Serialize<T>(T data) => JsonConvert.SerializeObject(data, typeof(T), Settings);

    public static T Deserialize<T>(string text) => JsonConvert.DeserializeObject<T>(text, Settings)!;

    private sealed class NonPublicSetterResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (!property.Writable && member is PropertyInfo info && info.SetMethod != null)
            {
                property.Writable = true;
            }

            return property;
        }
    }
}
