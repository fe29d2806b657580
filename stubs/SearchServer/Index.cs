// Stand-in for the separate search server, used for development and tests.
// This file: the document set (loaded from documents.xml), text processing (tokens, stems,
// snippets, marking) and indexing of fetched HTML pages (doNotify).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace SearchServer;

class Doc
{
    public string Url, Title = "", Lang = "en", Description = "", Text = "", Html;
    public int Type = 1, Size;
    public DateTime Modified;
    public List<int> Cats = new List<int>();
    public List<KeyValuePair<string, string>> Meta = new List<KeyValuePair<string, string>>();
    public List<Doc> Attachments = new List<Doc>();
    public Doc Parent;
    public byte[] Thumbnail;
    public string ThumbnailMime;
    // Token lists per field, lower case, and the same lists stemmed with the document's language.
    public string[] TitleTok, BodyTok, MetaTok, TitleStem, BodyStem, MetaStem;

    public string MetaValue(string name) =>
        Meta.Where(m => string.Equals(m.Key, name, StringComparison.OrdinalIgnoreCase)).Select(m => m.Value).FirstOrDefault();

    public void Analyse()
    {
        TitleTok = Text_.Tokens(Title); BodyTok = Text_.Tokens(Description + " " + Text);
        MetaTok = Text_.Tokens(string.Join(" ", Meta.Select(m => m.Value)));
        TitleStem = TitleTok.Select(t => Text_.Stem(t, Lang)).ToArray();
        BodyStem = BodyTok.Select(t => Text_.Stem(t, Lang)).ToArray();
        MetaStem = MetaTok.Select(t => Text_.Stem(t, Lang)).ToArray();
        if (Size == 0) Size = System.Text.Encoding.UTF8.GetByteCount(Html ?? (Title + " " + Text));
        foreach (var a in Attachments) { a.Parent = this; a.Lang = Lang; a.Analyse(); }
    }
}

class CategoryDef { public int Id, GroupId; public string Name, NameSv, GroupName, GroupNameSv; }
class LangDef { public int Id; public string Key; }
class BetDef { public string Term, Url, Title, Description, Lang; }

class Index
{
    public readonly object Sync = new object();
    public List<Doc> Docs = new List<Doc>();
    public List<CategoryDef> Categories = new List<CategoryDef>();
    public List<LangDef> Langs = new List<LangDef>();
    public List<BetDef> Bets = new List<BetDef>();
    public byte[] DefaultThumbnail; public string DefaultThumbnailMime = "image/png";
    public DateTime LastModified;   // whole seconds: sent as getParam.time and indexLastModified.t

    public static readonly Dictionary<string, int> DocTypes = new Dictionary<string, int>
    { { "html", 1 }, { "text", 2 }, { "pdf", 3 }, { "word", 5 }, { "excel", 6 }, { "powerpoint", 7 }, { "rtf", 8 }, { "image", 20 } };

    public static string TypeKey(int id) => DocTypes.First(p => p.Value == id).Key;

    public static Index Load(string file)
    {
        var root = XDocument.Load(file).Root;
        var ix = new Index();
        foreach (var g in root.Element("categories").Elements("group"))
            foreach (var c in g.Elements("category"))
                ix.Categories.Add(new CategoryDef
                {
                    Id = (int)c.Attribute("id"), Name = (string)c.Attribute("name"), NameSv = (string)c.Attribute("sv"),
                    GroupId = (int)g.Attribute("id"), GroupName = (string)g.Attribute("name"), GroupNameSv = (string)g.Attribute("sv")
                });
        foreach (var l in root.Element("languages").Elements("lang"))
            ix.Langs.Add(new LangDef { Id = (int)l.Attribute("id"), Key = (string)l.Attribute("key") });
        foreach (var b in root.Element("bets").Elements("bet"))
            ix.Bets.Add(new BetDef
            {
                Term = (string)b.Attribute("term"), Url = (string)b.Attribute("url"), Title = (string)b.Attribute("title"),
                Description = b.Value.Trim(), Lang = (string)b.Attribute("lang") ?? "en"
            });
        var thumb = root.Element("thumbnail");
        ix.DefaultThumbnail = Convert.FromBase64String(thumb.Value.Trim());
        ix.DefaultThumbnailMime = (string)thumb.Attribute("mime") ?? "image/png";
        foreach (var d in root.Elements("doc"))
        {
            var doc = ReadDoc(d);
            doc.Attachments = d.Elements("attachment").Select(ReadDoc).ToList();
            doc.Analyse();
            ix.Docs.Add(doc);
        }
        var now = DateTime.Now;
        ix.LastModified = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Local);
        return ix;
    }

    static Doc ReadDoc(XElement d)
    {
        // Dates are given as an age in days, so the age facets stay spread whenever the server starts.
        var days = (int?)d.Attribute("days") ?? 0;
        var modified = DateTime.Today.AddDays(-days).AddHours(9);
        if (modified > DateTime.Now) modified = DateTime.Today;
        var doc = new Doc
        {
            Url = (string)d.Attribute("url"), Title = (string)d.Attribute("title") ?? "", Lang = (string)d.Attribute("lang") ?? "en",
            Type = DocTypes[(string)d.Attribute("type") ?? "html"], Modified = modified,
            Size = (int?)d.Attribute("size") ?? 0,
            Description = ((string)d.Element("description") ?? "").Trim(),
            Text = Regex.Replace(((string)d.Element("text") ?? (d.HasElements ? "" : d.Value)).Trim(), @"\s+", " "),
            Cats = ((string)d.Attribute("cats") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
            Meta = d.Elements("meta").Select(m => new KeyValuePair<string, string>((string)m.Attribute("name"), m.Value.Trim())).ToList()
        };
        var t = d.Element("thumbnail");
        if (t != null) { doc.Thumbnail = Convert.FromBase64String(t.Value.Trim()); doc.ThumbnailMime = (string)t.Attribute("mime") ?? "image/png"; }
        return doc;
    }

    public void Touch()
    {
        var now = DateTime.Now;
        var t = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, DateTimeKind.Local);
        LastModified = t > LastModified ? t : LastModified.AddSeconds(1);
    }

    public Doc Find(string url)
    {
        if (string.IsNullOrEmpty(url)) return null;
        return Docs.Concat(Docs.SelectMany(d => d.Attachments))
                   .FirstOrDefault(d => string.Equals(d.Url.TrimEnd('/'), url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
    }

    // --- doNotify: fetch a page and (re)index it -------------------------------------------

    /// <summary>Fetches the URL. Returns true when the index now reflects it (indexed, or removed after a 404).</summary>
    public bool Refresh(string url)
    {
        string html, contentType;
        try
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.UserAgent = "GallaTixCrawler/1.0";
            req.Timeout = 15000;
            using (var resp = (HttpWebResponse)req.GetResponse())
            using (var reader = new System.IO.StreamReader(resp.GetResponseStream()))
            {
                contentType = resp.ContentType ?? "text/html";
                html = reader.ReadToEnd();
            }
        }
        catch (WebException e) when (e.Response is HttpWebResponse r && (r.StatusCode == HttpStatusCode.NotFound || r.StatusCode == HttpStatusCode.Gone))
        {
            lock (Sync) { if (Docs.RemoveAll(d => d.Url == url) > 0) Touch(); }
            Console.WriteLine("  notify: {0} is gone, removed", url);
            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine("  notify: {0} failed: {1}", url, e.Message);
            return false;
        }
        var doc = ParsePage(url, html, contentType);
        lock (Sync)
        {
            var old = Docs.FindIndex(d => d.Url == url);
            if (old >= 0) Docs[old] = doc; else Docs.Add(doc);
            Touch();
        }
        Console.WriteLine("  notify: {0} indexed: \"{1}\" ({2} words)", url, doc.Title, doc.BodyTok.Length);
        return true;
    }

    Doc ParsePage(string url, string html, string contentType)
    {
        var doc = new Doc { Url = url, Modified = DateTime.Now, Html = html };
        var binary = new[] { "pdf:3", "msword:5", "wordprocessing:5", "excel:6", "spreadsheet:6", "powerpoint:7", "presentation:7", "rtf:8", "image/:20" }
            .FirstOrDefault(t => contentType.Contains(t.Split(':')[0]));
        if (binary != null || contentType.Contains("text/plain"))
        {
            // No text extraction from binary formats: such a file is found by its name.
            doc.Type = binary == null ? 2 : int.Parse(binary.Split(':')[1]);
            doc.Html = null; doc.Text = binary == null ? html : "";
            doc.Title = Uri.UnescapeDataString(new Uri(url).Segments.Last());
            doc.Analyse();
            return doc;
        }
        var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        doc.Title = title.Success ? Decode(title.Groups[1].Value) : url;
        foreach (Match m in Regex.Matches(html, @"<meta\s[^>]*>", RegexOptions.IgnoreCase))
        {
            var name = Attr(m.Value, "name") ?? Attr(m.Value, "http-equiv");
            var content = Attr(m.Value, "content");
            if (string.IsNullOrEmpty(name) || content == null) continue;
            var key = name.StartsWith("EPI.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
            if (doc.MetaValue(name) == null) doc.Meta.Add(new KeyValuePair<string, string>(name, content));
            switch (key.ToLowerInvariant())
            {
                case "title": if (content.Length > 0) doc.Title = content; break;
                case "description": doc.Description = content; break;
                case "language": case "content-language": if (content.Length >= 2) doc.Lang = content.Substring(0, 2).ToLowerInvariant(); break;
                case "revised": case "modified":
                    if (DateTime.TryParse(content, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) doc.Modified = dt; break;
                case "category":
                    foreach (var part in content.Split(';', ',').Select(p => p.Trim()))
                        foreach (var c in Categories.Where(c => part.Equals(c.Name, StringComparison.OrdinalIgnoreCase) || part.Equals(c.NameSv, StringComparison.OrdinalIgnoreCase)))
                            if (!doc.Cats.Contains(c.Id)) doc.Cats.Add(c.Id);
                    break;
            }
        }
        var lang = Regex.Match(html, @"<html[^>]*\slang=""?([a-zA-Z]{2})", RegexOptions.IgnoreCase);
        if (lang.Success && doc.MetaValue("EPI.Language") == null) doc.Lang = lang.Groups[1].Value.ToLowerInvariant();
        if (!Langs.Any(l => l.Key == doc.Lang)) doc.Lang = Langs[0].Key;
        var body = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        doc.Text = Visible(body.Success ? body.Groups[1].Value : html);
        doc.Analyse();
        return doc;
    }

    static string Attr(string tag, string name)
    {
        var m = Regex.Match(tag, @"\s" + name + @"\s*=\s*(?:""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? Decode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) : null;
    }

    static string Decode(string s) => HttpUtility.HtmlDecode(s).Trim();

    public static string Visible(string html)
    {
        var s = Regex.Replace(html, @"<(script|style|noscript)[^>]*>.*?</\1>|<!--.*?-->", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        s = Regex.Replace(s, "<[^>]*>", " ");
        return Regex.Replace(HttpUtility.HtmlDecode(s), @"\s+", " ").Trim();
    }
}

/// <summary>Tokens, stems, edit distance, snippets and word marking.</summary>
static class Text_
{
    static readonly Regex Word = new Regex(@"[\p{L}\p{N}]+", RegexOptions.Compiled);

    /// <summary>HTML-encodes the five markup characters only (letters such as å, ä, ö stay as they are).</summary>
    public static string Html(string s) =>
        (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");

    public static string[] Tokens(string s) =>
        Word.Matches(s ?? "").Cast<Match>().Select(m => m.Value.ToLowerInvariant()).ToArray();

    static readonly string[] SvSuffixes =
        { "arnas", "ernas", "ornas", "arna", "erna", "orna", "heten", "heter", "ande", "ende", "aste", "are", "ast", "het", "ar", "er", "or", "en", "et", "na", "a", "e", "n", "s" };

    /// <summary>Simple suffix stripping: English (s, ing, ed, final e) or Swedish (longest listed suffix).</summary>
    public static string Stem(string w, string lang)
    {
        if (w.Length <= 3) return w;
        if (lang == "sv")
        {
            foreach (var suf in SvSuffixes)
                if (w.EndsWith(suf) && w.Length - suf.Length >= 3) return w.Substring(0, w.Length - suf.Length);
            return w;
        }
        if (w.EndsWith("ies") && w.Length > 4) return w.Substring(0, w.Length - 3) + "y";
        if (w.EndsWith("s") && !w.EndsWith("ss") && !w.EndsWith("us")) w = w.Substring(0, w.Length - 1);
        if (w.EndsWith("ing") && w.Length >= 6) w = w.Substring(0, w.Length - 3);
        else if (w.EndsWith("ed") && w.Length >= 5) w = w.Substring(0, w.Length - 2);
        if (w.EndsWith("e") && w.Length >= 4) w = w.Substring(0, w.Length - 1);
        return w;
    }

    /// <summary>The stems a query word may have: it can be of either language.</summary>
    public static string[] Stems(string w, IEnumerable<string> langs) => langs.Select(l => Stem(w, l)).Distinct().ToArray();

    public static int Distance(string a, string b, int max)
    {
        if (Math.Abs(a.Length - b.Length) > max) return max + 1;
        var prev = Enumerable.Range(0, b.Length + 1).ToArray();
        for (int i = 1; i <= a.Length; i++)
        {
            var cur = new int[b.Length + 1]; cur[0] = i; var best = i;
            for (int j = 1; j <= b.Length; j++)
            {
                cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
                best = Math.Min(best, cur[j]);
            }
            if (best > max) return max + 1;
            prev = cur;
        }
        return prev[b.Length];
    }

    /// <summary>HTML-encodes text and wraps the words for which isHit is true in the given tags.</summary>
    public static string Mark(string text, Func<string, bool> isHit, string open = "<strong>", string close = "</strong>")
    {
        var sb = new System.Text.StringBuilder(); int pos = 0;
        foreach (Match m in Word.Matches(text))
        {
            if (!isHit(m.Value.ToLowerInvariant())) continue;
            sb.Append(Text_.Html(text.Substring(pos, m.Index - pos))).Append(open).Append(Text_.Html(m.Value)).Append(close);
            pos = m.Index + m.Length;
        }
        return sb.Append(Text_.Html(text.Substring(pos))).ToString();
    }

    /// <summary>A window of about maxLength characters of the text around its first hit, with the hits marked.</summary>
    public static string Snippet(string text, Func<string, bool> isHit, int maxLength)
    {
        if (text.Length > maxLength)
        {
            var first = Word.Matches(text).Cast<Match>().FirstOrDefault(m => isHit(m.Value.ToLowerInvariant()));
            var start = first == null ? 0 : Math.Max(0, first.Index - maxLength / 4);
            if (start > 0) { var sp = text.IndexOf(' ', start); start = sp < 0 || sp > first.Index ? start : sp + 1; }
            var end = Math.Min(text.Length, start + maxLength);
            if (end < text.Length) { var sp = text.LastIndexOf(' ', end); if (sp > start) end = sp; }
            return (start > 0 ? "… " : "") + Mark(text.Substring(start, end - start), isHit) + (end < text.Length ? " …" : "");
        }
        return Mark(text, isHit);
    }

    public static readonly HashSet<string> StopWords = new HashSet<string>(
        ("the and for with that this from are was were you your our can will not but have has all any its into more about less " +
         "than some each over under what when where which also only their them they then there these those been every other very " +
         "och att det som för med den har inte till ett var men ska kan alla från eller vid också sina våra eftersom när där")
        .Split(' '));
}
