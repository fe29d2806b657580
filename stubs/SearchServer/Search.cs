// Stand-in for the separate search server, used for development and tests.
// This file: the query language (words, "phrases", -words, field:value filters, hidden: tokens,
// hidden:sort[:reverse][:meta]:<field>) and matching, ranking and sorting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SearchServer;

class Term
{
    public string[] Words;          // one word, or several for a phrase
    public bool Exclude;
    public bool IsPhrase => Words.Length > 1;
}

class Sort { public string Field; public bool Meta, Reverse; }

class Query
{
    public List<Term> Terms = new List<Term>();
    public List<KeyValuePair<string, string>> Filters = new List<KeyValuePair<string, string>>();
    public List<Sort> Sorts = new List<Sort>();
    public bool MatchAll;           // "*" (e.g. from hidden:*)
    public string Visible = "";     // what the user typed: everything but the hidden: tokens
    public bool Stemming = true;
    public string[] Langs;         // the index's languages: a query word is stemmed for each

    static readonly string[] FilterNames = { "site", "url", "lang", "type", "category", "cat" };

    public IEnumerable<Term> Positive => Terms.Where(t => !t.Exclude);
    public bool HasPhrase => Positive.Any(t => t.IsPhrase);
    public bool HasWord => Positive.Any(t => !t.IsPhrase);

    public static Query Parse(string text, Index index)
    {
        var q = new Query { Langs = index.Langs.Select(l => l.Key).ToArray() }; var visible = new List<string>();
        foreach (var raw in Split(text ?? ""))
        {
            var tok = raw; var hidden = false;
            if (tok.StartsWith("hidden:", StringComparison.OrdinalIgnoreCase)) { hidden = true; tok = tok.Substring(7); }
            if (!hidden) visible.Add(raw);
            if (tok.StartsWith("sort:", StringComparison.OrdinalIgnoreCase))
            {
                var parts = tok.Split(':').Skip(1).ToList();
                var s = new Sort();
                if (parts.Count > 1 && parts[0] == "reverse") { s.Reverse = true; parts.RemoveAt(0); }
                if (parts.Count > 1 && parts[0] == "meta") { s.Meta = true; parts.RemoveAt(0); }
                s.Field = string.Join(":", parts).ToLowerInvariant();
                q.Sorts.Add(s);
                continue;
            }
            if (tok == "*") { q.MatchAll = true; continue; }
            var exclude = tok.StartsWith("-") && tok.Length > 1;
            if (exclude) tok = tok.Substring(1);
            var colon = tok.IndexOf(':');
            if (!tok.StartsWith("\"") && colon > 0 && colon < tok.Length - 1)
            {
                var name = tok.Substring(0, colon).ToLowerInvariant();
                if (FilterNames.Contains(name) || index.Docs.Any(d => d.MetaValue(name) != null))
                {
                    q.Filters.Add(new KeyValuePair<string, string>((exclude ? "-" : "") + name, tok.Substring(colon + 1).Trim('"')));
                    continue;
                }
            }
            var words = Text_.Tokens(tok);
            if (words.Length > 0) q.Terms.Add(new Term { Words = words, Exclude = exclude });
        }
        q.Visible = string.Join(" ", visible);
        return q;
    }

    /// <summary>Splits on blanks, keeping "quoted phrases" (and prefix:"quoted values") together.</summary>
    static IEnumerable<string> Split(string s)
    {
        var cur = new System.Text.StringBuilder(); var quoted = false;
        foreach (var c in s + " ")
        {
            if (c == '"') quoted = !quoted;
            if (char.IsWhiteSpace(c) && !quoted) { if (cur.Length > 0) yield return cur.ToString(); cur.Clear(); }
            else cur.Append(c);
        }
    }

    // --- matching ---------------------------------------------------------------------------

    readonly Dictionary<string, string[]> stems = new Dictionary<string, string[]>();
    string[] StemsOf(string w) => stems.TryGetValue(w, out var s) ? s : stems[w] = Text_.Stems(w, Langs);

    public bool WordHit(string token, string stem, string word) => token == word || (Stemming && StemsOf(word).Contains(stem));

    /// <summary>True if a token of the text (any language) is one of the query's words; used for marking.</summary>
    public bool IsQueryWord(string token) =>
        Positive.SelectMany(t => t.Words).Any(w => w == token || (Stemming && StemsOf(w).Intersect(StemsOf(token)).Any()));

    /// <summary>How often the term occurs in one token list (for a phrase: how often the whole phrase does).</summary>
    public int Count(Term t, string[] tok, string[] stem)
    {
        int n = 0;
        for (int i = 0; i + t.Words.Length <= tok.Length; i++)
        {
            var all = true;
            for (int k = 0; k < t.Words.Length && all; k++) all = WordHit(tok[i + k], stem[i + k], t.Words[k]);
            if (all) n++;
        }
        return n;
    }

    /// <summary>Weighted term frequency in one document (title 3, meta 2, body 1), its attachments not included.</summary>
    public double Weight(Term t, Doc d) =>
        3 * Count(t, d.TitleTok, d.TitleStem) + Count(t, d.BodyTok, d.BodyStem) + 2 * Count(t, d.MetaTok, d.MetaStem);

    /// <summary>Whether the document (with its attachments) matches all terms; the score is tf·idf with attachments at half weight.</summary>
    public bool Matches(Doc d, Func<Term, double> idf, out double score)
    {
        score = 0;
        foreach (var t in Terms)
        {
            var w = Weight(t, d) + 0.5 * d.Attachments.Sum(a => Weight(t, a));
            if (t.Exclude ? w > 0 : w == 0) return false;
            if (!t.Exclude) score += w * idf(t) * (t.IsPhrase ? 2 : 1);
        }
        return true;
    }

    public bool AttachmentMatches(Doc a) => Positive.All(t => Weight(t, a) > 0);

    public bool PassesFilters(Doc d, Index index)
    {
        foreach (var f in Filters)
        {
            var name = f.Key.TrimStart('-'); var v = f.Value; bool ok;
            switch (name)
            {
                case "site": ok = Uri.TryCreate(d.Url, UriKind.Absolute, out var u) && (u.Host.Equals(v, StringComparison.OrdinalIgnoreCase) || u.Host.EndsWith("." + v, StringComparison.OrdinalIgnoreCase)); break;
                case "url": ok = d.Url.IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0; break;
                case "lang": ok = d.Lang.Equals(v, StringComparison.OrdinalIgnoreCase); break;
                case "type": ok = Index.TypeKey(d.Type).Equals(v, StringComparison.OrdinalIgnoreCase); break;
                case "category": case "cat":
                    ok = index.Categories.Any(c => d.Cats.Contains(c.Id) && (c.Id.ToString() == v || string.Equals(c.Name, v, StringComparison.OrdinalIgnoreCase) || string.Equals(c.NameSv, v, StringComparison.OrdinalIgnoreCase)));
                    break;
                default: ok = string.Equals(d.MetaValue(name), v, StringComparison.OrdinalIgnoreCase); break;
            }
            if (ok == f.Key.StartsWith("-")) return false;
        }
        return true;
    }

    // --- sorting ----------------------------------------------------------------------------

    /// <summary>
    /// Orders the matches. The engine's convention (the one the client's SortOrder.ToQueryLanguage
    /// produces): for relevance and date the "reverse" marker means descending (best, newest
    /// first); for every other field (title, size, meta attributes) no marker means descending and
    /// "reverse" ascending. A meta field named date/relevance/title/size that no document carries
    /// is the built-in field. Without any sort: relevance, best first.
    /// </summary>
    public List<KeyValuePair<Doc, double>> Order(List<KeyValuePair<Doc, double>> hits)
    {
        var sorts = Sorts.Count > 0 ? Sorts : new List<Sort> { new Sort { Field = "relevance", Reverse = true } };
        IOrderedEnumerable<KeyValuePair<Doc, double>> o = null;
        foreach (var s in sorts)
        {
            var builtIn = new[] { "relevance", "date", "title", "size" }.Contains(s.Field) && !(s.Meta && hits.Any(h => h.Key.MetaValue(s.Field) != null));
            var descending = (builtIn && (s.Field == "relevance" || s.Field == "date")) ? s.Reverse : !s.Reverse;
            Func<KeyValuePair<Doc, double>, IComparable> key;
            if (!builtIn)
            {
                // Documents without the attribute go last; numbers compare as numbers.
                Func<KeyValuePair<Doc, double>, bool> missing = h => h.Key.MetaValue(s.Field) == null;
                o = o == null ? hits.OrderBy(missing) : o.ThenBy(missing);
                Func<string, double?> num = v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : (double?)null;
                if (hits.All(h => missing(h) || num(h.Key.MetaValue(s.Field)) != null)) key = h => num(h.Key.MetaValue(s.Field)) ?? 0;
                else key = h => (h.Key.MetaValue(s.Field) ?? "").ToLowerInvariant();
            }
            else if (s.Field == "relevance") key = h => h.Value;
            else if (s.Field == "date") key = h => h.Key.Modified;
            else if (s.Field == "size") key = h => h.Key.Size;
            else key = h => h.Key.Title.ToLowerInvariant();
            o = o == null ? (descending ? hits.OrderByDescending(key) : hits.OrderBy(key))
                          : (descending ? o.ThenByDescending(key) : o.ThenBy(key));
        }
        return o.ThenByDescending(h => h.Value).ThenByDescending(h => h.Key.Modified).ThenBy(h => h.Key.Url).ToList();
    }
}
