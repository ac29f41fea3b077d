// Plain stand-in for an Elasticsearch 7 server, for NEST: a LoopbackServer on 127.0.0.1 that keeps the
// documents of each index in memory and answers index, get, delete, update (partial doc, upsert) and
// search (match_all, term, terms, match, range with date math, exists, ids, bool; from/size) in
// Elasticsearch's own wire format.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorroZo.Stubs.Elastic;

public static class ElasticStandIn
{
    private sealed class Doc
    {
        public JObject Source;
        public long Version, SeqNo;
    }

    private static readonly Dictionary<string, Dictionary<string, Doc>> Indices = new();
    private static LoopbackServer _server;
    private static long _seqNo;

    /// <summary>Listens on 127.0.0.1 at the port of the uri (another free port when it is taken),
    /// once per process; returns the uri it answers at.</summary>
    public static string Start(string uri)
    {
        lock (Indices)
            return (_server ??= new LoopbackServer(uri, Answer, new Dictionary<string, string> { ["X-Elastic-Product"] = "Elasticsearch" })).Url;
    }

    private static (int, string) Answer(HttpListenerRequest request, string text)
    {
        var body = text.Trim().Length == 0 ? null
            : JObject.Load(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
        // The query string is cut off here, so parameters such as refresh, routing, if_seq_no and
        // if_primary_term have no effect, while Elasticsearch applies them.
        var path = request.RawUrl.Split('?')[0].Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        int status;
        JObject reply;
        try
        {
            lock (Indices) (status, reply) = Handle(request.HttpMethod, path, body);
        }
        catch (Exception e) when (e is NotSupportedException or FormatException or InvalidCastException)
        {
            (status, reply) = Error(400, "parsing_exception", e.Message);
        }
        return (status, reply.ToString(Formatting.None));
    }

    private static (int, JObject) Handle(string method, string[] path, JObject body)
    {
        if (path.Length == 0)
            return (200, JObject.FromObject(new
            {
                name = "stand-in", cluster_name = "stand-in", cluster_uuid = "stand-in",
                version = new { number = "7.17.5", build_flavor = "default", lucene_version = "8.11.1",
                    minimum_wire_compatibility_version = "6.8.0", minimum_index_compatibility_version = "6.0.0-beta1" },
                tagline = "You Know, for Search"
            }));
        // Index names are matched literally, so a wildcard or an alias gives 404 here. Written
        // documents can be searched at once, with no wait for a refresh as in Elasticsearch.
        if (path[0] == "_search" || path.Length == 2 && path[1] == "_search")
            return Search(path.Length == 1 ? Indices.Keys.ToArray() : path[0].Split(','), body);

        var index = path[0];
        var id = path.Length > 2 ? path[2] : null;
        Indices.TryGetValue(index, out var docs);
        var doc = id != null && docs != null && docs.TryGetValue(id, out var found) ? found : null;
        switch (method, path.Length > 1 ? path[1] : null)
        {
            case ("PUT" or "POST", "_doc" or "_create"):
                if (path[1] == "_create" && doc != null)
                    return Error(409, "version_conflict_engine_exception", $"[{id}]: version conflict, document already exists");
                return Write(index, id ?? Guid.NewGuid().ToString("N"), body ?? new JObject());
            case ("GET", "_doc"):
                if (docs == null) return Error(404, "index_not_found_exception", $"no such index [{index}]");
                var reply = Meta(index, id, doc);
                reply["found"] = doc != null;
                if (doc != null) reply["_source"] = doc.Source;
                return (doc == null ? 404 : 200, reply);
            case ("DELETE", "_doc"):
                if (doc == null) return (404, Result(index, id, new Doc { SeqNo = _seqNo++, Version = 1 }, "not_found"));
                docs.Remove(id);
                doc.Version++;
                doc.SeqNo = _seqNo++;
                return (200, Result(index, id, doc, "deleted"));
            case ("POST", "_update"):
                var partial = body?["doc"] as JObject;
                if (doc == null)
                {
                    var upsert = body?["doc_as_upsert"]?.Value<bool>() == true ? partial : body?["upsert"] as JObject;
                    return upsert == null
                        ? Error(404, "document_missing_exception", $"[_doc][{id}]: document missing")
                        : Write(index, id, upsert);
                }
                // Scripted updates, which Elasticsearch runs, are refused here. Answer turns this
                // exception into a 400 parsing_exception.
                if (partial == null) throw new NotSupportedException("the stand-in updates with a partial doc only");
                var merged = (JObject)doc.Source.DeepClone();
                merged.Merge(partial, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
                if (body["detect_noop"]?.Value<bool>() != false && JToken.DeepEquals(merged, doc.Source))
                    return (200, Result(index, id, doc, "noop"));
                return Write(index, id, merged);
        }
        // Other endpoints, such as _bulk, _count or PUT /{index} to create an index, end here with
        // 400, where Elasticsearch serves them.
        return Error(400, "illegal_argument_exception", $"no handler for {method} /{string.Join('/', path)}");
    }

    private static (int, JObject) Write(string index, string id, JObject source)
    {
        if (!Indices.TryGetValue(index, out var docs)) Indices[index] = docs = new Dictionary<string, Doc>();
        var created = !docs.TryGetValue(id, out var old);
        var doc = docs[id] = new Doc { Source = source, Version = (old?.Version ?? 0) + 1, SeqNo = _seqNo++ };
        return (created ? 201 : 200, Result(index, id, doc, created ? "created" : "updated"));
    }

    private static JObject Meta(string index, string id, Doc doc)
    {
        var meta = new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id };
        if (doc != null)
        {
            meta["_version"] = doc.Version;
            meta["_seq_no"] = doc.SeqNo;
            // _primary_term is fixed at 1, and _seqNo counts across all indices, not per shard as
            // in Elasticsearch.
            meta["_primary_term"] = 1;
        }
        return meta;
    }

    private static JObject Result(string index, string id, Doc doc, string result)
    {
        var reply = Meta(index, id, doc);
        reply["result"] = result;
        reply["_shards"] = new JObject { ["total"] = 1, ["successful"] = result == "noop" ? 0 : 1, ["failed"] = 0 };
        return reply;
    }

    private static (int, JObject) Error(int status, string type, string reason)
    {
        var cause = new JObject { ["type"] = type, ["reason"] = reason };
        return (status, new JObject { ["error"] = new JObject(cause.Properties()) { ["root_cause"] = new JArray(cause) }, ["status"] = status });
    }

    private static (int, JObject) Search(string[] indices, JObject body)
    {
        var missing = indices.FirstOrDefault(i => !Indices.ContainsKey(i));
        if (missing != null) return Error(404, "index_not_found_exception", $"no such index [{missing}]");
        var matches = indices.SelectMany(i => Indices[i].Select(d => (Index: i, Id: d.Key, d.Value.Source)))
            .Where(d => Matches(d.Id, d.Source, body?["query"] as JObject)).ToList();
        // Only query, from and size are read from the body, so sort and aggregations are ignored.
        // Hits keep dictionary order and each scores 1.0, instead of being ranked by relevance.
        var hits = matches.Skip(body?["from"]?.Value<int>() ?? 0).Take(body?["size"]?.Value<int>() ?? 10)
            .Select(d => new JObject { ["_index"] = d.Index, ["_type"] = "_doc", ["_id"] = d.Id, ["_score"] = 1.0, ["_source"] = d.Source });
        return (200, new JObject
        {
            ["took"] = 0, ["timed_out"] = false,
            ["_shards"] = new JObject { ["total"] = indices.Length, ["successful"] = indices.Length, ["skipped"] = 0, ["failed"] = 0 },
            ["hits"] = new JObject
            {
                ["total"] = new JObject { ["value"] = matches.Count, ["relation"] = "eq" },
                ["max_score"] = matches.Count > 0 ? 1.0 : null,
                ["hits"] = new JArray(hits)
            }
        });
    }

    private static bool Matches(string id, JObject source, JObject query)
    {
        if (query == null) return true;
        var clause = query.Properties().Single();
        if (clause.Name is "match_all" or "match_none") return clause.Name == "match_all";
        var args = (JObject)clause.Value;
        if (clause.Name == "bool")
        {
            IEnumerable<JObject> Clauses(string name) => args[name] is JArray a ? a.Cast<JObject>() : args[name] is JObject o ? [o] : [];
            bool All(string name) => Clauses(name).All(q => Matches(id, source, q));
            var should = Clauses("should").ToList();
            var required = args["minimum_should_match"]?.Value<int>() ?? ((args["must"] ?? args["filter"]) == null && should.Count > 0 ? 1 : 0);
            return All("must") && All("filter") && !Clauses("must_not").Any(q => Matches(id, source, q))
                   && should.Count(q => Matches(id, source, q)) >= required;
        }
        if (clause.Name == "ids") return args["values"].Any(v => (string)v == id);
        var field = args.Properties().First(p => !p.Name.StartsWith('_') && p.Name != "boost");
        var values = Values(source, Field(clause.Name == "exists" ? (string)field.Value : field.Name).Split('.'), 0).Where(v => v.Type != JTokenType.Null).ToList();
        switch (clause.Name)
        {
            case "exists":
                return values.Count > 0;
            case "term":
                var term = field.Value is JObject t ? t["value"] : field.Value;
                return values.Any(v => Text(v) == Text(term));
            case "terms":
                return values.Any(v => field.Value.Any(w => Text(v) == Text(w)));
            case "match":
                var words = Words(field.Value is JObject m ? m["query"] : field.Value);
                return values.Any(v => Words(v).Intersect(words).Any());
            case "range":
                var bounds = (JObject)field.Value;
                return values.Any(v => bounds.Properties().All(b => b.Name switch
                {
                    "gt" => Compare(v, b.Value, true) > 0,
                    "gte" => Compare(v, b.Value, false) >= 0,
                    "lt" => Compare(v, b.Value, false) < 0,
                    "lte" => Compare(v, b.Value, true) <= 0,
                    _ => true
                }));
        }
        throw new NotSupportedException($"unknown query [{clause.Name}]");
    }

    /// <summary>
    /// A field and its .keyword subfield read the same source value here. Elasticsearch analyzes
    /// the text field, so a term query on it behaves differently there.
    /// </summary>
    private static string Field(string name) => name.EndsWith(".keyword") ? name[..^8] : name;

    private static IEnumerable<JToken> Values(JToken token, string[] path, int i) =>
        token is JArray array ? array.SelectMany(t => Values(t, path, i))
        : i == path.Length ? [token]
        : token is JObject o && o.TryGetValue(path[i], out var next) ? Values(next, path, i + 1) : [];

    private static string Text(JToken token) =>
        token is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : token?.ToString(Formatting.None);

    private static string[] Words(JToken token) =>
        Regex.Split(Text(token)?.ToLowerInvariant() ?? "", @"\W+").Where(w => w.Length > 0).ToArray();

    /// <summary>Compares a document value with a range bound: as numbers, else as dates (the bound may be
    /// date math, rounded up for gt/lte), else as text.</summary>
    private static int Compare(JToken value, JToken bound, bool roundUp)
    {
        if (value.Type is JTokenType.Integer or JTokenType.Float)
            return value.Value<double>().CompareTo(Convert.ToDouble(((JValue)bound).Value, CultureInfo.InvariantCulture));
        if (TryDate(Text(value), false, out var date) && TryDate(Text(bound), roundUp, out var limit))
            return date.CompareTo(limit);
        return string.CompareOrdinal(Text(value), Text(bound));
    }

    private static bool TryDate(string text, bool roundUp, out DateTimeOffset date)
    {
        var anchor = text.StartsWith("now") ? "now" : text.Split("||")[0];
        if (anchor == "now") date = DateTimeOffset.UtcNow;
        else if (!DateTimeOffset.TryParse(anchor, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date)) return false;
        foreach (Match m in Regex.Matches(text[anchor.Length..].TrimStart('|'), @"([+-])(\d+)([yMwdhHms])|/([yMwdhHms])"))
        {
            if (m.Groups[4].Success)
            {
                var unit = m.Groups[4].Value;
                var d = date.DateTime;
                var start = new DateTimeOffset(unit switch
                {
                    "y" => new DateTime(d.Year, 1, 1),
                    "M" => new DateTime(d.Year, d.Month, 1),
                    "w" => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7)),
                    "d" => d.Date,
                    "h" or "H" => d.Date.AddHours(d.Hour),
                    "m" => d.Date.AddHours(d.Hour).AddMinutes(d.Minute),
                    _ => d.Date.AddHours(d.Hour).AddMinutes(d.Minute).AddSeconds(d.Second)
                }, date.Offset);
                date = roundUp ? Add(start, unit, 1).AddTicks(-TimeSpan.TicksPerMillisecond) : start;
            }
            else date = Add(date, m.Groups[3].Value, int.Parse(m.Groups[2].Value) * (m.Groups[1].Value == "-" ? -1 : 1));
        }
        return true;
    }

    private static DateTimeOffset Add(DateTimeOffset date, string unit, int n) => unit switch
    {
        "y" => date.AddYears(n), "M" => date.AddMonths(n), "w" => date.AddDays(7 * n), "d" => date.AddDays(n),
        "h" or "H" => date.AddHours(n), "m" => date.AddMinutes(n), _ => date.AddSeconds(n)
    };
}
