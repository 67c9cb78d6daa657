// Stand-in for an Elasticsearch 7 node and the password reset service, for this app's calls
// only, in memory. It answers what the NEST 7.17.5 client sends for them: the product check
// (GET /), index and create (PUT /{index}/_doc/{id}, /{index}/_create/{id}), search
// (term, terms, bool, nested, wildcard, match_all, sort, from/size), update with a partial doc,
// and delete; plus GET /reset.php?mail=...&lang=..., which "sends" a reset mail (a printed
// line) when a stored document has that email, and answers 404 otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SearchNodeStandIn
{
    public sealed class SearchNode : IDisposable
    {
        sealed class Doc
        {
            public JsonObject Source;
            public long Version;
            public long Seq;
        }

        sealed class Reply
        {
            public int Status;
            public JsonNode Body;
            public string Text;
            public Reply(int status, JsonNode body) { Status = status; Body = body; }
        }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, Dictionary<string, Doc>> indices = new Dictionary<string, Dictionary<string, Doc>>();
        long seq;

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        SearchNode(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public static SearchNode Start(int port) => new SearchNode(port);

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (gate) reply = Handle(req.HttpMethod, req.Url.AbsolutePath, req.QueryString, body);
            }
            catch (Exception e)
            {
                // Every failure becomes a 400 parsing_exception here, including an unknown query
                // kind thrown by Score; Elasticsearch picks the status and error type by the kind
                // of failure.
                reply = Error(400, "parsing_exception", e.Message, null);
            }
            var res = ctx.Response;
            res.StatusCode = reply.Status;
            res.Headers["X-Elastic-Product"] = "Elasticsearch";
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Text ?? reply.Body?.ToJsonString() ?? "");
            res.ContentType = reply.Text != null ? "text/plain; charset=UTF-8" : "application/json; charset=UTF-8";
            if (req.HttpMethod != "HEAD") res.OutputStream.Write(bytes, 0, bytes.Length);
            res.Close();
        }

        Reply Handle(string method, string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            string[] parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

            if (parts.Length == 0)
                return new Reply(200, new JsonObject
                {
                    ["name"] = "search-node",
                    ["cluster_name"] = "elasticsearch",
                    ["cluster_uuid"] = "stand-in-cluster",
                    ["version"] = new JsonObject
                    {
                        ["number"] = "7.17.5", ["build_flavor"] = "default", ["build_type"] = "tar",
                        ["build_hash"] = "0000000", ["build_date"] = "2022-06-23T00:00:00.000Z",
                        ["build_snapshot"] = false, ["lucene_version"] = "8.11.1",
                        ["minimum_wire_compatibility_version"] = "6.8.0",
                        ["minimum_index_compatibility_version"] = "6.0.0-beta1"
                    },
                    ["tagline"] = "You Know, for Search"
                });

            if (parts.Length == 1 && parts[0] == "reset.php" && method == "GET")
                return Reset(query["mail"], query["lang"]);

            string index = parts[0];
            if (parts.Length == 2 && parts[1] == "_search")
                return Search(index, string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject());
            // Only requests with an id in the path are routed. POST /{index}/_doc without an id,
            // which Elasticsearch answers with a generated id, falls through to the 400 below.
            if (parts.Length == 3 && (parts[1] == "_doc" || parts[1] == "_create") && (method == "PUT" || method == "POST"))
                return IndexDoc(index, parts[2], JsonNode.Parse(body).AsObject(), parts[1] == "_create" || query["op_type"] == "create");
            if (parts.Length == 3 && parts[1] == "_update" && method == "POST")
                return Update(index, parts[2], JsonNode.Parse(body).AsObject());
            if (parts.Length == 3 && parts[1] == "_doc" && method == "DELETE")
                return Delete(index, parts[2]);

            return Error(400, "illegal_argument_exception", "no handler found for uri [" + path + "] and method [" + method + "]", null);
        }

        // --- documents -------------------------------------------------------------------

        Reply IndexDoc(string index, string id, JsonObject source, bool create)
        {
            if (!indices.TryGetValue(index, out var docs)) indices[index] = docs = new Dictionary<string, Doc>();
            docs.TryGetValue(id, out var old);
            if (old != null && create)
                return Error(409, "version_conflict_engine_exception",
                    "[" + id + "]: version conflict, document already exists (current version [" + old.Version + "])", index);
            var doc = new Doc { Source = source, Version = (old?.Version ?? 0) + 1, Seq = ++seq };
            // The document is searchable at once here, whereas Elasticsearch shows a write to
            // search only after the index is refreshed.
            docs[id] = doc;
            return new Reply(old == null ? 201 : 200, DocResult(index, id, doc.Version, old == null ? "created" : "updated"));
        }

        Reply Update(string index, string id, JsonObject body)
        {
            if (!indices.TryGetValue(index, out var docs) || !docs.TryGetValue(id, out var doc))
                return Error(404, "document_missing_exception", "[_doc][" + id + "]: document missing", index);
            string before = doc.Source.ToJsonString();
            if (body["doc"] is JsonObject partial) Merge(doc.Source, partial);
            bool changed = before != doc.Source.ToJsonString();
            if (changed) { doc.Version++; doc.Seq = ++seq; }
            return new Reply(200, DocResult(index, id, doc.Version, changed ? "updated" : "noop"));
        }

        static void Merge(JsonObject target, JsonObject partial)
        {
            foreach (var kv in partial.ToList())
            {
                if (kv.Value is JsonObject inner && target[kv.Key] is JsonObject existing) Merge(existing, inner);
                else target[kv.Key] = kv.Value?.DeepClone();
            }
        }

        Reply Delete(string index, string id)
        {
            if (indices.TryGetValue(index, out var docs) && docs.TryGetValue(id, out var doc))
            {
                docs.Remove(id);
                return new Reply(200, DocResult(index, id, doc.Version + 1, "deleted"));
            }
            return new Reply(404, DocResult(index, id, 1, "not_found"));
        }

        JsonObject DocResult(string index, string id, long version, string result) => new JsonObject
        {
            ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["_version"] = version, ["result"] = result,
            ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
            ["_seq_no"] = seq, ["_primary_term"] = 1
        };

        static Reply Error(int status, string type, string reason, string index)
        {
            var cause = new JsonObject { ["type"] = type, ["reason"] = reason };
            if (index != null) { cause["index_uuid"] = "_na_"; cause["index"] = index; }
            var error = (JsonObject)cause.DeepClone();
            error["root_cause"] = new JsonArray(cause);
            return new Reply(status, new JsonObject { ["error"] = error, ["status"] = status });
        }

        // --- password reset ----------------------------------------------------------------

        Reply Reset(string mail, string lang)
        {
            bool known = !string.IsNullOrEmpty(mail) && indices.Values.SelectMany(d => d.Values)
                .Any(d => d.Source["email"] is JsonValue v && Str(v) == mail);
            if (!known) return new Reply(404, null) { Text = "unknown address" };
            Console.WriteLine("[reset] a password reset mail went to " + mail + (string.IsNullOrEmpty(lang) ? "" : " (language: " + lang + ")"));
            return new Reply(200, null) { Text = "reset mail sent" };
        }

        // --- search ------------------------------------------------------------------------

        Reply Search(string index, JsonObject body)
        {
            if (!indices.TryGetValue(index, out var docs))
            {
                var r = Error(404, "index_not_found_exception", "no such index [" + index + "]", index);
                foreach (var o in new[] { r.Body["error"].AsObject(), r.Body["error"]["root_cause"][0].AsObject() })
                { o["resource.type"] = "index_or_alias"; o["resource.id"] = index; }
                return r;
            }

            var query = body["query"] as JsonObject ?? new JsonObject { ["match_all"] = new JsonObject() };
            var hits = docs.Select(kv => (id: kv.Key, doc: kv.Value, score: Score(query, kv.Value.Source)))
                .Where(h => h.score != null).OrderBy(h => h.doc.Seq).ToList();

            var sorts = new List<(string field, bool desc)>();
            if (body["sort"] is JsonNode sortNode)
                foreach (var s in sortNode is JsonArray arr ? arr.ToList() : new List<JsonNode> { sortNode })
                {
                    if (s is JsonValue sv) { string f = Str(sv); sorts.Add((f, f == "_score")); continue; }
                    var kv = s.AsObject().First();
                    string order = kv.Value is JsonObject oo ? Str(oo["order"]) : Str(kv.Value);
                    sorts.Add((kv.Key, order == null ? kv.Key == "_score" : order == "desc"));
                }
            if (sorts.Count == 0) sorts.Add(("_score", true));

            hits.Sort((a, b) =>
            {
                foreach (var (field, desc) in sorts)
                {
                    int c = field == "_score"
                        ? Nullable.Compare(a.score, b.score)
                        : CompareValues(SortValue(a.doc.Source, field), SortValue(b.doc.Source, field), desc);
                    if (c != 0) return desc ? -c : c;
                }
                return a.doc.Seq.CompareTo(b.doc.Seq);
            });

            bool scored = sorts.Any(s => s.field == "_score") || body["track_scores"]?.GetValue<bool>() == true;
            bool explicitSort = body["sort"] != null;
            // Any from and size are accepted; Elasticsearch rejects a page whose from plus size
            // exceeds the index's max_result_window, 10000 by default.
            int from = body["from"]?.GetValue<int>() ?? 0, size = body["size"]?.GetValue<int>() ?? 10;
            var page = new JsonArray();
            foreach (var h in hits.Skip(from).Take(size))
            {
                var hit = new JsonObject
                {
                    ["_index"] = index, ["_type"] = "_doc", ["_id"] = h.id,
                    ["_score"] = scored ? h.score : null, ["_source"] = h.doc.Source.DeepClone()
                };
                if (explicitSort)
                    hit["sort"] = new JsonArray(sorts.Select(s => s.field == "_score" ? JsonValue.Create(h.score) : SortValue(h.doc.Source, s.field)?.DeepClone()).ToArray());
                page.Add(hit);
            }
            // The total is always exact with relation eq here; Elasticsearch 7 by default counts
            // exactly only up to 10000 hits and reports gte beyond that.
            return new Reply(200, new JsonObject
            {
                ["took"] = 1, ["timed_out"] = false,
                ["_shards"] = new JsonObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
                ["hits"] = new JsonObject
                {
                    ["total"] = new JsonObject { ["value"] = hits.Count, ["relation"] = "eq" },
                    ["max_score"] = scored && hits.Count > 0 ? hits.Max(h => h.score) : null,
                    ["hits"] = page
                }
            });
        }

        // Missing values sort last in either direction, as in ES.
        static int CompareValues(JsonNode a, JsonNode b, bool desc)
        {
            if (a == null || b == null) return a == null && b == null ? 0 : (a == null ? 1 : -1) * (desc ? -1 : 1);
            if (a is JsonValue va && b is JsonValue vb && va.TryGetValue(out double da) && vb.TryGetValue(out double db))
                return da.CompareTo(db);
            return string.CompareOrdinal(Str(a), Str(b));
        }

        static JsonNode SortValue(JsonObject source, string field) => Values(source, field).FirstOrDefault();

        // The score of a query on a document: null when it does not match, else the count of
        // matching clauses.
        static double? Score(JsonObject query, JsonObject source)
        {
            var (kind, node) = (query.First().Key, query.First().Value);
            switch (kind)
            {
                case "match_all":
                    return 1;
                case "term":
                {
                    var (field, v) = FieldAndValue(node.AsObject());
                    string want = Str(v is JsonObject o ? o["value"] : v);
                    // The whole stored value is compared as a string, as for a keyword field. On
                    // an analyzed text field, Elasticsearch matches single lowercased tokens
                    // instead, so a term holding a full multi-word value would not match there.
                    return Values(source, field).Any(x => Str(x) == want) ? 1 : null;
                }
                case "terms":
                {
                    var kv = node.AsObject().First(p => p.Value is JsonArray);
                    var wanted = kv.Value.AsArray().Select(Str).ToHashSet();
                    return Values(source, kv.Key).Any(x => wanted.Contains(Str(x))) ? 1 : null;
                }
                case "wildcard":
                {
                    var (field, v) = FieldAndValue(node.AsObject());
                    string pattern = Str(v is JsonObject o ? (o["value"] ?? o["wildcard"]) : v);
                    var re = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
                    return Values(source, field).SelectMany(x => Words(Str(x))).Any(w => re.IsMatch(w)) ? 1 : null;
                }
                case "nested":
                    // The inner query is scored against the whole document, so two clauses can be
                    // met by different elements of one array. Elasticsearch's nested query
                    // requires them to match within a single nested object.
                    return Score(node["query"].AsObject(), source);
                case "bool":
                {
                    double score = 0;
                    int shouldCount = 0, matchedShould = 0;
                    bool hasMust = false;
                    foreach (var kv in node.AsObject())
                    {
                        // Plain values such as minimum_should_match are skipped. A should-only
                        // bool then needs one match, as in Elasticsearch, which can also be told
                        // by minimum_should_match to demand more.
                        if (kv.Value is not JsonObject && kv.Value is not JsonArray) continue;
                        var clauses = kv.Value is JsonArray a ? a.Select(c => c.AsObject()).ToList() : new List<JsonObject> { kv.Value.AsObject() };
                        foreach (var clause in clauses)
                        {
                            double? s = Score(clause, source);
                            switch (kv.Key)
                            {
                                case "must": hasMust = true; if (s == null) return null; score += s.Value; break;
                                case "filter": hasMust = true; if (s == null) return null; break;
                                case "must_not": if (s != null) return null; break;
                                case "should": shouldCount++; if (s != null) { matchedShould++; score += s.Value; } break;
                            }
                        }
                    }
                    if (shouldCount > 0 && !hasMust && matchedShould == 0) return null;
                    return score;
                }
                default:
                    throw new InvalidOperationException("unknown query [" + kind + "]");
            }
        }

        static (string, JsonNode) FieldAndValue(JsonObject o)
        {
            var kv = o.First();
            return (kv.Key, kv.Value);
        }

        // The values at a dotted path; arrays on the way are walked through.
        static IEnumerable<JsonNode> Values(JsonNode node, string path)
        {
            var current = new List<JsonNode> { node };
            foreach (string part in path.Split('.'))
                current = current.SelectMany(Flatten).OfType<JsonObject>().Select(o => o[part]).Where(n => n != null).ToList();
            return current.SelectMany(Flatten).Where(n => n is JsonValue);
        }

        static IEnumerable<JsonNode> Flatten(JsonNode n) => n is JsonArray a ? a.SelectMany(Flatten) : new[] { n };

        static IEnumerable<string> Words(string text) =>
            Regex.Split(text ?? "", @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).Select(w => w.ToLowerInvariant());

        static string Str(JsonNode n) =>
            n == null ? null : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
    }
}
