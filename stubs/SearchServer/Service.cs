// Stand-in for the separate search server, used for development and tests.
// This file: the SOAP operations (urn:gallatix). Each one reads the request element by its
// local names and builds the response elements in the order the client's proxy types expect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace SearchServer;

class SoapFault : Exception { public string Code; public SoapFault(string code, string message) : base(message) { Code = code; } }

class Service
{
    static readonly XNamespace N = "urn:gallatix";
    static XElement E(string name, params object[] content) => new XElement(N + name, content);

    readonly Index ix; readonly int port;
    readonly DateTime started = DateTime.Now;
    int lastResponseId;
    class Served { public string Text, Lang, Tokens; public int Hits; public DateTime Time; }
    class Click { public string Url, User; public int Mode, ResponseId, HitNr; public DateTime Time; }
    readonly List<Served> served = new List<Served>();
    readonly List<Click> clicks = new List<Click>();
    readonly List<string> notified = new List<string>();
    public static readonly string Version = typeof(Service).Assembly.GetName().Version.ToString();

    public Service(Index index, int port) { ix = index; this.port = port; }

    // --- reading requests ----------------------------------------------------------------------
    static XElement C(XElement e, string name) => e?.Elements().FirstOrDefault(x => x.Name.LocalName == name);
    static string S(XElement e, string name) => C(e, name)?.Value;
    static int I(XElement e, string name, int dflt = 0) => int.TryParse(S(e, name), out var v) ? v : dflt;
    static bool B(XElement e, string name) => S(e, name)?.Trim() == "true";
    static Dictionary<string, string> Params(XElement req)
    {
        var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var p in req.Elements().Where(x => x.Name.LocalName == "parameters"))
            if (S(p, "key") != null) d[S(p, "key")] = S(p, "value") ?? "";
        return d;
    }
    static string P(Dictionary<string, string> p, string key, string dflt = "") => p.TryGetValue(key, out var v) ? v : dflt;
    static int P(Dictionary<string, string> p, string key, int dflt) => int.TryParse(P(p, key), out var v) && v > 0 ? v : dflt;
    static string Lang2(string s) => string.IsNullOrEmpty(s) ? "" : s.Substring(0, Math.Min(2, s.Length)).ToLowerInvariant();
    static string Date(DateTime d) => XmlConvert.ToString(d, XmlDateTimeSerializationMode.Local);

    public XElement Dispatch(XElement op, out string summary)
    {
        var req = C(op, "request");
        summary = "";
        switch (op.Name.LocalName)
        {
            case "getParam": return GetParam(req, out summary);
            case "doSearch": return DoSearch(req, out summary);
            case "doClick": return DoClick(req, out summary);
            case "doQueryCompletion": return DoQueryCompletion(req, out summary);
            case "doStatistics": return DoStatistics(req, out summary);
            case "getCachedPage": return GetCachedPage(req, out summary);
            case "doNotify": return DoNotify(req, out summary);
            case "getStatsAccess":
                var url = string.Format("http://127.0.0.1:{0}/stats", port) + (string.IsNullOrEmpty(S(req, "ilang")) ? "" : "?lang=" + Lang2(S(req, "ilang")));
                summary = url;
                return E("getStatsAccessResponse", E("StatsAccessResponse", E("url", url)));
            case "Ping": return E("PingResponse", E("r", true));
            default: throw new SoapFault("Client", "Unknown operation " + op.Name);
        }
    }

    int LangId(string key) => ix.Langs.First(l => l.Key == key).Id;
    static readonly int[] AgeIds = { 0, 1, 2, 3, 4, 5 };   // AgeGroupingTypes: Any, Today, Yesterday, Week, Month, Year
    static bool InAge(DateTime d, int age)
    {
        var today = DateTime.Today;
        switch (age)
        {
            case 1: return d >= today;
            case 2: return d >= today.AddDays(-1);
            case 3: return d >= today.AddDays(-7);
            case 4: return d >= today.AddMonths(-1);
            case 5: return d >= today.AddYears(-1);
            default: return true;
        }
    }

    // --- getParam ------------------------------------------------------------------------------
    XElement GetParam(XElement req, out string summary)
    {
        var sv = Lang2(S(req, "ilang")) == "sv";
        lock (ix.Sync)
        {
            var docs = ix.Docs;
            summary = string.Format("ilang={0} time={1}", S(req, "ilang"), Date(ix.LastModified));
            return E("getParamResponse", E("ParamResponse",
                E("ok", true), E("notUpdated", false), E("time", Date(ix.LastModified)),
                B(req, "getCategories") ? E("cats", ix.Categories.Select(c => E("Category",
                    E("groupId", c.GroupId), E("groupName", sv ? c.GroupNameSv ?? c.GroupName : c.GroupName), E("id", c.Id),
                    E("name", sv ? c.NameSv ?? c.Name : c.Name), E("nDocs", docs.Count(d => d.Cats.Contains(c.Id)))))) : null,
                B(req, "getBestBets") ? E("bets", ix.Bets.Select((b, i) => BetXml(b, i))) : null,
                B(req, "getDoctypes") ? E("docs", docs.Select(d => d.Type).Where(t => t != 20).Distinct().OrderBy(t => t).Select(t => E("DocType",
                    E("id", t), E("key", Index.TypeKey(t)), E("nrHits", docs.Count(d => d.Type == t))))) : null,
                // dates is always sent: the client reads dates.s unconditionally.
                E("dates", E("s", Date(docs.Count > 0 ? docs.Min(d => d.Modified) : DateTime.Today))),
                B(req, "getAges") ? E("ages", AgeIds.Select(a => E("Age", E("id", a), E("nrHits", docs.Count(d => InAge(d.Modified, a)))))) : null,
                B(req, "getLanguages") ? E("langs", ix.Langs.Select(l => E("Lang",
                    E("id", l.Id), E("key", l.Key), E("nrHits", docs.Count(d => d.Lang == l.Key))))) : null));
        }
    }

    XElement BetXml(BetDef b, int nr)
    {
        var host = new Uri(b.Url).Host;
        return E("Bet", E("betNr", nr), E("title", b.Title), E("description", b.Description),
            E("isExternal", !ix.Docs.Any(d => new Uri(d.Url).Host == host)), E("langId", LangId(b.Lang)), E("url", Uri.EscapeDataString(b.Url)));
    }

    // --- doSearch ------------------------------------------------------------------------------
    XElement DoSearch(XElement req, out string summary)
    {
        var p = Params(req);
        var ilang = Lang2(S(req, "ilang")); var sv = ilang == "sv";
        var pageSize = I(req, "nHits"); if (pageSize <= 0) pageSize = 10;
        var batch = Math.Max(1, I(req, "batchNumber"));
        lock (ix.Sync)
        {
            var q = Query.Parse(S(req, "query"), ix);
            q.Stemming = B(C(req, "stemming"), "v");
            if (q.Visible.Trim().Equals("gallatix:version", StringComparison.OrdinalIgnoreCase))
            {
                summary = "version";
                return SearchXml(q.Visible, VersionTable(), 0, 0, pageSize, 1, 0, new Doc[0], new Doc[0], null, null, null, null, null, null, null, NextId(), q, p);
            }

            // Text matching, hidden filters; then the facet filters of the request.
            var idfCache = new Dictionary<Term, double>();
            Func<Term, double> idf = t => idfCache.TryGetValue(t, out var v) ? v : idfCache[t] =
                Math.Log((ix.Docs.Count + 1.0) / (ix.Docs.Count(d => q.Weight(t, d) + d.Attachments.Sum(a => q.Weight(t, a)) > 0) + 1.0)) + 1;
            var scores = new Dictionary<Doc, double>();
            if (q.Positive.Any() || q.MatchAll || q.Filters.Any())
                foreach (var d in ix.Docs)
                    if (q.PassesFilters(d, ix) && q.Matches(d, idf, out var score)) scores[d] = score;

            var selCats = C(req, "category")?.Elements().Select(x => int.Parse(x.Value)).ToList() ?? new List<int>();
            var langFilter = I(C(req, "language"), "v", -2);
            var format = I(C(req, "format"), "v");
            var age = I(C(req, "age"), "v");
            var range = C(req, "date");
            DateTime? from = S(range, "s") != null ? XmlConvert.ToDateTime(S(range, "s"), XmlDateTimeSerializationMode.Local) : (DateTime?)null;
            DateTime? to = S(range, "e") != null ? XmlConvert.ToDateTime(S(range, "e"), XmlDateTimeSerializationMode.Local) : (DateTime?)null;
            var multi = P(p, "multipleChoiceFacets").Split(',').Select(x => int.TryParse(x, out var g) ? g : -1).ToList();
            // Categories: any selected value within a group, all groups with a selection.
            Func<Doc, int, bool> catsOk = (d, skipGroup) => ix.Categories.Where(c => selCats.Contains(c.Id) && c.GroupId != skipGroup)
                .GroupBy(c => c.GroupId).All(g => g.Any(c => d.Cats.Contains(c.Id)));
            Func<Doc, bool> othersOk = d => (langFilter < 0 || LangId(d.Lang) == langFilter) && (format <= 0 || d.Type == format)
                && InAge(d.Modified, age) && (from == null || d.Modified >= from) && (to == null || d.Modified <= to);
            // Images are listed apart (imageHits) and are not counted in nHits nor in the facets.
            var candidates = scores.Keys.Where(d => d.Type != 20).ToList();
            var matches = candidates.Where(d => othersOk(d) && catsOk(d, int.MinValue)).ToList();
            var images = q.Order(scores.Where(h => h.Key.Type == 20 && othersOk(h.Key) && catsOk(h.Key, int.MinValue)).ToList()).Take(5).Select(h => h.Key).ToArray();

            // Counts over the matches. A category group named in multipleChoiceFacets is counted
            // without its own selection, so its other values still show how many they would add.
            var cats = ix.Categories.Select(c => new { c, n = candidates.Count(d => d.Cats.Contains(c.Id) && othersOk(d) && catsOk(d, multi.Contains(c.GroupId) ? c.GroupId : int.MinValue)) })
                .Where(x => x.n > 0).Select(x => E("HitCategory", E("groupId", x.c.GroupId), E("groupName", sv ? x.c.GroupNameSv ?? x.c.GroupName : x.c.GroupName), E("id", x.c.Id), E("nHits", x.n)));
            var langs = ix.Langs.Select(l => Part(l.Id, matches.Count(d => d.Lang == l.Key))).Where(x => x != null);
            var types = matches.Select(d => d.Type).Distinct().OrderBy(t => t).Select(t => Part(t, matches.Count(d => d.Type == t)));
            var ages = AgeIds.Select(a => Part(a, matches.Count(d => InAge(d.Modified, a)))).Where(x => x != null);

            var ranked = q.Order(matches.Select(d => new KeyValuePair<Doc, double>(d, scores[d])).ToList());
            var total = ranked.Count;
            var nBatch = (total + pageSize - 1) / pageSize;
            batch = Math.Min(batch, Math.Max(1, nBatch));
            var page = ranked.Skip((batch - 1) * pageSize).Take(pageSize).Select(h => h.Key).ToArray();

            var spells = B(req, "spellSuggestion") ? new XElement[0] : Spells(q);
            var maxRef = P(p, "maxQueryRefinements", 10);
            var refinements = Refinements(q, ranked.Select(h => h.Key).ToList(), maxRef);
            var bets = ix.Bets.Where(b => BetMatches(q, b)).Select((b, i) => BetXml(b, i));

            var shown = Text_.Html(q.Visible.Trim());
            var message = shown.Length == 0 ? string.Format(sv ? "{0} dokument" : "{0} documents", total)
                : total == 0 ? string.Format(sv ? "Inga träffar för <strong>{0}</strong>" : "No hits for <strong>{0}</strong>", shown)
                : string.Format(sv ? "{0} {1} för <strong>{2}</strong>" : "{0} {1} for <strong>{2}</strong>", total, sv ? (total == 1 ? "träff" : "träffar") : (total == 1 ? "hit" : "hits"), shown)
                  + (nBatch > 1 ? string.Format(sv ? ", visar {0}–{1}" : ", showing {0}–{1}", (batch - 1) * pageSize + 1, (batch - 1) * pageSize + page.Length) : "");

            if (q.Visible.Trim().Length > 0 && batch == 1 && P(p, "nonInteractive") != "True")
                served.Add(new Served { Text = Regex.Replace(q.Visible.ToLowerInvariant().Replace(",", " ").Replace("\"", "").Replace("\\", ""), @"\s+", " ").Trim(), Lang = ilang, Tokens = S(req, "userTokens"), Hits = total, Time = DateTime.Now });
            var id = NextId();
            summary = string.Format("\"{0}\" {1} hits, page {2}/{3}, rid {4}", S(req, "query"), total, batch, nBatch, id);
            return SearchXml(q.Visible, message, total, total == 0 ? 0 : (batch - 1) * pageSize + 1, pageSize, batch, nBatch, page, images,
                cats, langs, types, ages, bets, spells, refinements, id, q, p);
        }
    }

    int NextId() => Interlocked.Increment(ref lastResponseId);
    static XElement Part(int id, int n) => n == 0 ? null : E("HitPartition", E("id", id), E("nHits", n));

    XElement SearchXml(string query, string message, int nHits, int first, int pageSize, int batch, int nBatch, Doc[] hits, Doc[] images,
        IEnumerable<XElement> cats, IEnumerable<XElement> langs, IEnumerable<XElement> types, IEnumerable<XElement> ages,
        IEnumerable<XElement> bets, IEnumerable<XElement> spells, IEnumerable<XElement> refinements, int responseId, Query q, Dictionary<string, string> p)
    {
        var n = first;
        return E("doSearchResponse", E("SearchResponse",
            E("query", query), E("message", message), E("ok", true), E("nHits", nHits), E("first", first), E("nHitsBatch", pageSize),
            E("batchNumber", batch), E("nBatch", nBatch), E("hits", hits.Select(h => HitXml(h, q, p, n++))), E("imageHits", images.Select(h => HitXml(h, q, p, 0))),
            E("cats", cats), E("matchingCats"), E("languages", langs), E("docTypes", types), E("ages", ages), E("bets", bets), E("spells", spells),
            E("queryRefinements", refinements), E("responseId", responseId), E("indexLastModified", E("t", Date(ix.LastModified)))));
    }

    XElement HitXml(Doc d, Query q, Dictionary<string, string> p, int hitNr)
    {
        var onlyMatching = P(p, "matchingAttachmentsOnly") == "True";
        var atts = d.Attachments.Where(a => !onlyMatching || q.AttachmentMatches(a)).Take(P(p, "maxAttachments", 10));
        var title = d.Title.Length > 0 ? d.Title : d.Url.TrimEnd('/').Split('/').Last();
        var thumb = d.Thumbnail == null ? "" : "data:" + d.ThumbnailMime + ";base64," + Convert.ToBase64String(d.Thumbnail);
        return E("Hit",
            d.Parent == null ? E("attachments", E("attachments", atts.Select(a => HitXml(a, q, p, hitNr)))) : null,
            E("matchesQuery", d.Parent == null || q.AttachmentMatches(d)), E("size", d.Size), E("contextLink", d.Parent?.Url ?? ""),
            E("description", Text_.Snippet(d.Text.Length > 0 ? d.Text : d.Description, q.IsQueryWord, P(p, "textExtractLengthMax", 200))), E("doctypeId", d.Type),
            E("categoryIds", (d.Parent ?? d).Cats.Select(c => E("int", c))), E("inFrame", false), E("langId", LangId((d.Parent ?? d).Lang)),
            E("metaAttributes", P(p, "metaAttributes") != "False" ? d.Meta.Select(a => E("MetaAttr", E("name", a.Key), E("value", a.Value))) : null),
            E("metaDescription", d.Description), E("modDate", Date(d.Modified)), E("sourceLink", d.Url),
            E("sourceLinkHighlighted", Text_.Mark(d.Url, q.IsQueryWord)), E("specialText", ""), E("teaserImageUrl", thumb),
            // The identifier: a CMS page's ID from its EPI.ID meta tag (the integration checks the
            // reader's access to that page), else the URL.
            E("title", Text_.Mark(title, q.IsQueryWord)), E("dcIdentifier", d.MetaValue("EPI.ID") ?? d.Url), E("hitNr", hitNr));
    }

    bool BetMatches(Query q, BetDef b)
    {
        var words = q.Positive.SelectMany(t => t.Words).ToList();
        return Text_.Tokens(b.Term).All(w => words.Any(qw => qw == w || (q.Stemming && Text_.Stems(qw, q.Langs).Intersect(Text_.Stems(w, q.Langs)).Any())));
    }

    // --- spelling and refinements ------------------------------------------------------------
    Dictionary<string, int> vocabulary; DateTime vocabularyTime;
    Dictionary<string, int> Vocabulary()
    {
        if (vocabulary != null && vocabularyTime == ix.LastModified) return vocabulary;
        vocabulary = ix.Docs.Concat(ix.Docs.SelectMany(d => d.Attachments))
            .SelectMany(d => d.TitleTok.Concat(d.BodyTok).Concat(d.MetaTok).Distinct())
            .Where(w => w.Length >= 3 && !w.All(char.IsDigit)).GroupBy(w => w).ToDictionary(g => g.Key, g => g.Count());
        vocabularyTime = ix.LastModified;
        return vocabulary;
    }

    /// <summary>For each query word that no document contains, the nearest vocabulary words (edit distance 1, or 2 for longer words).</summary>
    IEnumerable<XElement> Spells(Query q)
    {
        var voc = Vocabulary();
        var fixes = new Dictionary<string, List<string>>();
        foreach (var w in q.Positive.Where(t => !t.IsPhrase).Select(t => t.Words[0]).Distinct())
        {
            var t = new Term { Words = new[] { w } };
            if (w.Length < 3 || ix.Docs.Any(d => q.Weight(t, d) > 0 || d.Attachments.Any(a => q.Weight(t, a) > 0))) continue;
            var max = w.Length <= 4 ? 1 : 2;
            var cands = voc.Select(v => new { v.Key, df = v.Value, dist = Text_.Distance(w, v.Key, max) }).Where(c => c.dist <= max)
                .OrderBy(c => c.dist).ThenByDescending(c => c.df).ThenBy(c => c.Key).Select(c => c.Key).Take(3).ToList();
            if (cands.Count > 0) fixes[w] = cands;
        }
        if (fixes.Count == 0) yield break;
        var firstWord = fixes.Keys.First();
        for (int alt = 0; alt < fixes[firstWord].Count; alt++)
        {
            var repl = fixes.ToDictionary(f => f.Key, f => f.Key == firstWord ? f.Value[alt] : f.Value[0]);
            yield return E("Spell", E("spell", Rewrite(q.Visible, repl, false)), E("htmlspell", Rewrite(q.Visible, repl, true)), E("autoCorrect", false));
        }
    }

    static string Rewrite(string text, Dictionary<string, string> repl, bool html)
    {
        var sb = new System.Text.StringBuilder(); int pos = 0;
        Func<string, string> enc = s => html ? Text_.Html(s) : s;
        foreach (Match m in Regex.Matches(text, @"[\p{L}\p{N}]+"))
        {
            if (!repl.TryGetValue(m.Value.ToLowerInvariant(), out var r)) continue;
            sb.Append(enc(text.Substring(pos, m.Index - pos))).Append(html ? "<strong>" + enc(r) + "</strong>" : r);
            pos = m.Index + m.Length;
        }
        return sb.Append(enc(text.Substring(pos))).ToString().Trim();
    }

    /// <summary>Words that occur in several, but not all, of the best hits: each one narrows the query.</summary>
    IEnumerable<XElement> Refinements(Query q, List<Doc> ranked, int max)
    {
        var top = ranked.Take(50).ToList();
        if (top.Count < 2 || q.Visible.Trim().Length == 0) return new XElement[0];
        // Counted per stem, so "bicycle" and "bicycles" are one refinement (the most frequent form).
        return top.SelectMany(d => d.TitleTok.Concat(d.BodyTok).Where(w => w.Length >= 4 && !w.All(char.IsDigit) && !Text_.StopWords.Contains(w))
                .GroupBy(w => Text_.Stem(w, d.Lang)).Select(g => new { stem = g.Key, forms = g.ToList() }))
            .GroupBy(x => x.stem).Select(g => new { w = g.SelectMany(x => x.forms).GroupBy(f => f).OrderByDescending(f => f.Count()).First().Key, n = g.Count() })
            .Where(x => !q.IsQueryWord(x.w))
            .Where(x => x.n >= 2 && (x.n < top.Count || top.Count == 2))
            .OrderByDescending(x => x.n).ThenBy(x => x.w).Take(max)
            .Select(x => E("queryRefinements", E("query", q.Visible.Trim() + " " + x.w), E("newTerms", x.w)));
    }

    string VersionTable()
    {
        Func<string, object, string> row = (k, v) => string.Format("<tr><th bgcolor='#DDDDDD'>{0}</th><td>{1}</td></tr>", k, Text_.Html(v.ToString()));
        return "<h3>GallaTix search server (stand-in)</h3><table border='1'>" + row("Version", Version) + row("Documents", ix.Docs.Count)
            + row("Languages", string.Join(", ", ix.Langs.Select(l => l.Key))) + row("Index last modified", Date(ix.LastModified))
            + row("Started", Date(started)) + row("Queries served", served.Count) + row("Clicks", clicks.Count) + "</table>";
    }

    // --- clicks, statistics, completion ---------------------------------------------------------
    XElement DoClick(XElement req, out string summary)
    {
        var c = new Click { Url = S(req, "url"), Mode = I(req, "mode"), ResponseId = I(req, "responseId"), HitNr = I(req, "hitNr", -1), User = S(req, "userIdentifier"), Time = DateTime.Now };
        var ok = !string.IsNullOrEmpty(c.Url) && c.Mode >= 0 && c.Mode <= 3;
        if (ok) lock (ix.Sync) clicks.Add(c);
        summary = string.Format("{0} mode={1} rid={2} hit={3} ok={4}", c.Url, c.Mode, c.ResponseId, c.HitNr, ok);
        return E("doClickResponse", E("ClickResponse", E("ok", ok)));
    }

    static string Json(IEnumerable<string> items) =>
        "[" + string.Join(",", items.Select(s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")) + "]";

    XElement DoStatistics(XElement req, out string summary)
    {
        var p = Params(req);
        var type = P(p, "type"); var lang = Lang2(P(p, "ilang")); var n = P(p, "nQueries", 10);
        List<string> items;
        lock (ix.Sync)
            items = type != "topQueries" ? new List<string>() : served.Where(s => s.Hits > 0 && (lang == "" || s.Lang == lang)).GroupBy(s => s.Text)
                .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Max(s => s.Time)).Take(n).Select(g => g.Key).ToList();
        summary = string.Format("type={0} ilang={1} n={2}: {3}", type, lang, n, Json(items));
        return E("doStatisticsResponse", E("response", E("jsonResponse", Json(items))));
    }

    /// <summary>Served queries that start with the typed text, then the typed text with its last word completed from the vocabulary.</summary>
    XElement DoQueryCompletion(XElement req, out string summary)
    {
        var p = Params(req);
        var typed = Regex.Replace(P(p, "query").ToLowerInvariant(), @"\s+", " ").TrimStart();
        var lang = Lang2(P(p, "ilang"));
        var list = new List<string>();
        if (typed.Trim().Length > 0)
            lock (ix.Sync)
            {
                list.AddRange(served.Where(s => s.Text.StartsWith(typed) && s.Text != typed.Trim() && s.Hits > 0 && (lang == "" || s.Lang == lang))
                    .GroupBy(s => s.Text).OrderByDescending(g => g.Count()).Select(g => g.Key));
                var cut = typed.LastIndexOf(' ') + 1;
                var prefix = typed.Substring(cut);
                if (prefix.Length > 0)
                {
                    var inLang = new HashSet<string>(ix.Docs.Where(d => d.Lang == lang).SelectMany(d => d.TitleTok.Concat(d.BodyTok)));
                    list.AddRange(Vocabulary().Where(w => w.Key.StartsWith(prefix) && w.Key != prefix && !Text_.StopWords.Contains(w.Key))
                        .OrderByDescending(w => inLang.Contains(w.Key)).ThenByDescending(w => w.Value).ThenBy(w => w.Key)
                        .Select(w => typed.Substring(0, cut) + w.Key));
                }
            }
        var json = Json(list.Distinct().Take(10));
        summary = string.Format("\"{0}\" ilang={1}: {2}", typed, lang, json);
        return E("doQueryCompletionResponse", E("response", E("jsonResponse", Text_.Html(json))));
    }

    // --- cached page ----------------------------------------------------------------------------
    XElement GetCachedPage(XElement req, out string summary)
    {
        var p = Params(req);
        var url = S(req, "url");
        Doc doc; Query q; string page;
        lock (ix.Sync)
        {
            doc = ix.Find(url);
            q = Query.Parse(S(req, "query"), ix);
            page = doc == null ? string.Format("<html><head><title>Not in the index</title></head><body><p>{0} is not in the index.</p></body></html>", Text_.Html(url))
                               : doc.Html ?? PageOf(doc);
        }
        var baseUrl = P(p, "baseUrl", url); var target = P(p, "target");
        var marks = 0;
        page = Kwic(page, q, doc?.Lang ?? "en", baseUrl, target, ref marks);
        var type = q.HasWord && q.HasPhrase ? "WORD&PHRASE" : q.HasPhrase ? "PHRASE" : q.HasWord ? "WORD" : "";
        var thumbDoc = doc?.Thumbnail != null ? doc : doc?.Parent?.Thumbnail != null ? doc.Parent : null;
        summary = string.Format("{0} \"{1}\" found={2} marks={3}", url, S(req, "query"), doc != null, marks);
        return E("getCachedPageResponse", E("CachedPageResponse",
            E("dcIdentifier", doc?.Url ?? ""), E("nmarks", marks), E("page", page),
            E("thumbnail", E("image", Convert.ToBase64String(thumbDoc?.Thumbnail ?? ix.DefaultThumbnail)), E("mimeType", thumbDoc?.ThumbnailMime ?? ix.DefaultThumbnailMime)),
            E("type", type), E("ok", doc != null)));
    }

    static string PageOf(Doc d)
    {
        Func<string, string> h = Text_.Html;
        return string.Format("<!DOCTYPE html><html lang=\"{0}\"><head><meta charset=\"utf-8\"><title>{1}</title>{2}</head><body><h1>{1}</h1>{3}<p>{4}</p>{5}</body></html>",
            d.Lang, h(d.Title), string.Concat(d.Meta.Select(m => string.Format("<meta name=\"{0}\" content=\"{1}\">", h(m.Key), h(m.Value)))),
            d.Description.Length > 0 ? "<p><em>" + h(d.Description) + "</em></p>" : "", h(d.Text),
            d.Attachments.Count == 0 ? "" : "<ul>" + string.Concat(d.Attachments.Select(a => string.Format("<li><a href=\"{0}\">{1}</a></li>", h(a.Url), h(a.Title)))) + "</ul>");
    }

    /// <summary>
    /// Puts {KWIC-HEAD} (and a base element) at the start of head and {KWIC-BODY} at the start of body,
    /// and marks the query's words and phrases in the body text as &lt;a name="kwicN"&gt;&lt;/a&gt;&lt;span class="kwic"&gt;…&lt;/span&gt;.
    /// </summary>
    static string Kwic(string page, Query q, string lang, string baseUrl, string target, ref int marks)
    {
        var headTag = Regex.Match(page, @"<head(\s[^>]*)?>", RegexOptions.IgnoreCase);
        if (!headTag.Success)
        {
            var html = Regex.Match(page, @"<html[^>]*>", RegexOptions.IgnoreCase);
            page = page.Insert(html.Success ? html.Index + html.Length : 0, "<head></head>");
            headTag = Regex.Match(page, @"<head>", RegexOptions.IgnoreCase);
        }
        var baseTag = Regex.IsMatch(page, @"<base\s", RegexOptions.IgnoreCase) ? "" :
            string.Format("<base href=\"{0}\"{1}>", Text_.Html(baseUrl ?? ""), target.Length > 0 ? " target=\"" + Text_.Html(target) + "\"" : "");
        page = page.Insert(headTag.Index + headTag.Length, "{KWIC-HEAD}" + baseTag);
        var bodyTag = Regex.Match(page, @"<body(\s[^>]*)?>", RegexOptions.IgnoreCase);
        if (!bodyTag.Success)
        {
            var headEnd = page.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            page = page.Insert(headEnd + 7, "<body>") + "</body>";
            bodyTag = Regex.Match(page, @"<body>", RegexOptions.IgnoreCase);
        }
        var start = bodyTag.Index + bodyTag.Length;
        var sb = new System.Text.StringBuilder(page.Substring(0, start)).Append("{KWIC-BODY}");
        var skip = false; var n = 0;
        foreach (var part in Regex.Split(page.Substring(start), @"(<[^>]*>)"))
        {
            if (part.StartsWith("<"))
            {
                if (Regex.IsMatch(part, @"^<(script|style|textarea|title)\b", RegexOptions.IgnoreCase)) skip = true;
                else if (Regex.IsMatch(part, @"^</(script|style|textarea|title)\b", RegexOptions.IgnoreCase)) skip = false;
                sb.Append(part);
            }
            else sb.Append(skip ? part : MarkSegment(part, q, lang, ref n));
        }
        marks = n;
        return sb.ToString();
    }

    static string MarkSegment(string text, Query q, string lang, ref int n)
    {
        var words = Regex.Matches(text, @"&[#\w]+;|[\p{L}\p{N}]+").Cast<Match>().Where(m => m.Value[0] != '&').ToList();
        var terms = q.Positive.OrderByDescending(t => t.Words.Length).ToList();
        var sb = new System.Text.StringBuilder(); int pos = 0;
        for (int i = 0; i < words.Count; i++)
        {
            var t = terms.FirstOrDefault(term => i + term.Words.Length <= words.Count && Enumerable.Range(0, term.Words.Length).All(k =>
            {
                var tok = words[i + k].Value.ToLowerInvariant();
                return q.WordHit(tok, Text_.Stem(tok, lang), term.Words[k]);
            }));
            if (t == null) continue;
            var last = words[i + t.Words.Length - 1];
            sb.Append(text, pos, words[i].Index - pos).AppendFormat("<a name=\"kwic{0}\"></a><span class=\"kwic\">{1}</span>", n++, text.Substring(words[i].Index, last.Index + last.Length - words[i].Index));
            pos = last.Index + last.Length;
            i += t.Words.Length - 1;
        }
        return sb.Append(text.Substring(pos)).ToString();
    }

    // --- notify ---------------------------------------------------------------------------------
    // Each URL is fetched at once and again a moment later, as a real server crawls what it is
    // notified of a while later: a CMS notifies a page just before it deletes or moves it, and the
    // second fetch finds it gone. The statistics page lists the URLs.
    XElement DoNotify(XElement req, out string summary)
    {
        var urls = C(req, "urls")?.Descendants().Where(e => !e.HasElements).Select(e => e.Value.Trim()).Where(u => u.Length > 0).ToList() ?? new List<string>();
        if (urls.Count == 0) urls = req?.Elements().Where(e => e.Name.LocalName == "urls" && !e.HasElements).Select(e => e.Value.Trim()).ToList() ?? urls;
        var ok = urls.Count > 0;
        foreach (var u in urls) ok &= ix.Refresh(u);
        lock (notified) notified.AddRange(urls);
        System.Threading.Tasks.Task.Delay(1000).ContinueWith(_ => urls.ForEach(u => ix.Refresh(u)));
        summary = string.Format("{0} url(s) ok={1}", urls.Count, ok);
        return E("doNotifyResponse", E("response", E("ok", ok)));
    }

    // --- GET /stats -------------------------------------------------------------------------------
    public string StatsPage(string lang)
    {
        Func<object, string> h = o => Text_.Html(o.ToString());
        var sb = new System.Text.StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Search statistics</title></head><body><h1>Search statistics</h1>");
        lock (ix.Sync)
        {
            sb.AppendFormat("<p>Server {0} (stand-in), started {1}. Index last modified {2}.</p>", h(Version), h(Date(started)), h(Date(ix.LastModified)));
            sb.AppendFormat("<h2>Documents: {0}</h2><ul>{1}</ul>", ix.Docs.Count,
                string.Concat(ix.Langs.Select(l => string.Format("<li>{0}: {1}</li>", h(l.Key), ix.Docs.Count(d => d.Lang == l.Key)))));
            var qs = served.Where(s => string.IsNullOrEmpty(lang) || s.Lang == lang).ToList();
            sb.AppendFormat("<h2>Queries served{0}: {1}</h2><table border=\"1\"><tr><th>Query</th><th>Language</th><th>Count</th><th>Hits (last)</th><th>User tokens (last)</th></tr>",
                string.IsNullOrEmpty(lang) ? "" : " (" + h(lang) + ")", qs.Count);
            foreach (var g in qs.GroupBy(s => new { s.Text, s.Lang }).OrderByDescending(g => g.Count()).ThenBy(g => g.Key.Text))
                sb.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", h(g.Key.Text), h(g.Key.Lang), g.Count(), g.Last().Hits, h(g.Last().Tokens ?? ""));
            sb.AppendFormat("</table><h2>Clicks: {0}</h2><table border=\"1\"><tr><th>URL</th><th>Mode</th><th>Count</th></tr>", clicks.Count);
            var modes = new[] { "Hit", "BestBet", "PageLoad", "Conversion" };
            foreach (var g in clicks.GroupBy(c => new { c.Url, c.Mode }).OrderByDescending(g => g.Count()).ThenBy(g => g.Key.Url))
                sb.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", h(g.Key.Url), modes[g.Key.Mode], g.Count());
        }
        lock (notified)
            sb.AppendFormat("</table><h2>Notified: {0}</h2><ol>{1}</ol>", notified.Count, string.Concat(notified.Select(u => "<li>" + h(u) + "</li>")));
        return sb.Append("</body></html>").ToString();
    }
}
