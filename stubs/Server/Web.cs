// Stand-in for the app's back end: JSON in and out (the app reads with Newtonsoft, so no JSON null is ever sent).
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NorveNex.Server;

public static class Web
{
    static readonly JsonSerializerOptions Out = new JsonSerializerOptions
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };
    static readonly JsonNodeOptions In = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
    static readonly JsonDocumentOptions InDoc = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    /// <summary>Serializes with the C# member names as written and drops every null member.</summary>
    public static string ToJson(object value)
    {
        JsonNode node = value as JsonNode ?? JsonSerializer.SerializeToNode(value, Out);
        return Strip(node?.DeepClone())?.ToJsonString() ?? "null";
    }

    static JsonNode Strip(JsonNode node)
    {
        if (node is JsonObject o)
        {
            foreach (var key in o.Where(p => p.Value == null).Select(p => p.Key).ToList()) o.Remove(key);
            foreach (var p in o.ToList()) Strip(p.Value);
        }
        else if (node is JsonArray a)
            foreach (var item in a) Strip(item);
        return node;
    }

    public static IResult Json(object value, int status = 200) =>
        Results.Content(ToJson(value), "application/json; charset=utf-8", Encoding.UTF8, status);

    public static IResult Text(string text, int status = 200) =>
        Results.Content(text, "text/plain; charset=utf-8", Encoding.UTF8, status);

    public static IResult Html(string html, int status = 200) =>
        Results.Content(html, "text/html; charset=utf-8", Encoding.UTF8, status);

    public static JsonObject Parse(string text) =>
        string.IsNullOrWhiteSpace(text) ? new JsonObject(In) : JsonNode.Parse(text, In, InDoc) as JsonObject ?? new JsonObject(In);

    /// <summary>The request body as a JSON object whose member names match without regard to case (empty body: empty object).</summary>
    public static async Task<JsonObject> Body(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body, Encoding.UTF8);
        string text = await reader.ReadToEndAsync();
        try { return Parse(text); }
        catch (JsonException) { return new JsonObject(In); }
    }

    public static JsonNode Node(object value) => JsonSerializer.SerializeToNode(value, Out);

    public static T Read<T>(string text) => JsonSerializer.Deserialize<T>(text, new JsonSerializerOptions
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        PropertyNameCaseInsensitive = true,
    });

    // Member readers: tolerant of numbers sent as strings and strings sent as numbers, as Newtonsoft is.
    public static string Str(this JsonObject o, string name)
    {
        if (o == null || !o.TryGetPropertyValue(name, out var n) || n == null) return null;
        return n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString().Trim('"');
    }

    public static Guid? Guid(this JsonObject o, string name) =>
        System.Guid.TryParse(o.Str(name), out var g) ? g : null;

    public static int? Int(this JsonObject o, string name) =>
        int.TryParse(o.Str(name), out var i) ? i : null;

    public static bool? Bool(this JsonObject o, string name) =>
        bool.TryParse(o.Str(name), out var b) ? b : null;

    public static DateTimeOffset? Date(this JsonObject o, string name) =>
        DateTimeOffset.TryParse(o.Str(name), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d : null;

    public static JsonObject Obj(this JsonObject o, string name) =>
        o != null && o.TryGetPropertyValue(name, out var n) ? n as JsonObject : null;

    public static IEnumerable<JsonObject> Objs(this JsonObject o, string name) =>
        (o != null && o.TryGetPropertyValue(name, out var n) && n is JsonArray a ? a.OfType<JsonObject>() : Enumerable.Empty<JsonObject>()).ToList();

    public static IEnumerable<string> Strs(this JsonObject o, string name) =>
        o != null && o.TryGetPropertyValue(name, out var n) && n is JsonArray a
            ? a.Where(x => x != null).Select(x => x is JsonValue v && v.TryGetValue(out string s) ? s : x.ToJsonString().Trim('"')).ToList()
            : new List<string>();

    public static string Query(this HttpRequest r, string name) =>
        r.Query.FirstOrDefault(q => string.Equals(q.Key, name, StringComparison.OrdinalIgnoreCase)).Value.ToString() is { Length: > 0 } s ? s : null;

    public static string Header(this HttpRequest r, string name) =>
        r.Headers.TryGetValue(name, out var v) && !string.IsNullOrEmpty(v.ToString()) ? v.ToString() : null;

    public static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
}
