// Stand-in for the Utf8Json library (not served by any registry here). Only the members this
// project calls, handing on to System.Text.Json: camelCase names, case-insensitive reading, and
// nulls left out for the ExcludeNull resolver.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Utf8Json
{
    public interface IJsonFormatterResolver
    {
        JsonSerializerOptions Options { get; }
    }

    public static class JsonSerializer
    {
        public static byte[] Serialize<T>(T value, IJsonFormatterResolver resolver)
            => System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value, resolver.Options);

        public static Task SerializeAsync<T>(Stream stream, T value, IJsonFormatterResolver resolver)
            => System.Text.Json.JsonSerializer.SerializeAsync(stream, value, resolver.Options);

        public static async Task<T> DeserializeAsync<T>(Stream stream, IJsonFormatterResolver resolver)
            => (await System.Text.Json.JsonSerializer.DeserializeAsync<T>(stream, resolver.Options))!;
    }
}

namespace Utf8Json.Resolvers
{
    public sealed class StandardResolver : IJsonFormatterResolver
    {
        public static readonly IJsonFormatterResolver CamelCase = new StandardResolver(JsonIgnoreCondition.Never);
        public static readonly IJsonFormatterResolver ExcludeNullCamelCase = new StandardResolver(JsonIgnoreCondition.WhenWritingNull);

        private StandardResolver(JsonIgnoreCondition ignoreCondition)
        {
            Options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                PropertyNameCaseInsensitive = true,
                DefaultIgnoreCondition = ignoreCondition,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
            };
        }

        public JsonSerializerOptions Options { get; }
    }
}
