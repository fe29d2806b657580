using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using log4net;
using log4net.Appender;

namespace GallaTix.Logging
{
    public static class LoggingUtility
    {
        /// <summary>
        /// The log file of the embedded log4net configuration, relative to the application.
        /// </summary>
        public const string LOGFILEPATH = "gallatix.log";

        private static readonly Regex EntryStart = new Regex(@"^(?<date>\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d+) \[(?<level>[A-Z]+)\] (?<logger>\S*) - (?<message>.*)$");

        /// <summary>
        /// The file that the GallaTix appender writes to now; empty when it is not configured.
        /// </summary>
        public static string GetCurrentLogFileName()
        {
            var appender = LogManager.GetRepository(typeof(LoggingUtility).Assembly).GetAppenders()
                .OfType<FileAppender>().FirstOrDefault(a => a.Name == "GallaTix-LogFileAppender");
            return appender == null ? string.Empty : appender.File;
        }

        /// <summary>
        /// The log file's entries as &lt;logs&gt;&lt;log date level logger&gt;message&lt;/log&gt;&lt;/logs&gt;, only those
        /// that name the search index when one is given; empty when there is no log file.
        /// </summary>
        public static string FilterLogFileXml(string searchIndexName)
        {
            var fileName = GetCurrentLogFileName();
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return string.Empty;

            var logs = new XElement("logs");
            XElement entry = null;
            using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var match = EntryStart.Match(line);
                    if (match.Success)
                    {
                        entry = new XElement("log", new XAttribute("date", match.Groups["date"].Value),
                            new XAttribute("level", match.Groups["level"].Value),
                            new XAttribute("logger", match.Groups["logger"].Value), match.Groups["message"].Value);
                        logs.Add(entry);
                    }
                    else if (entry != null)
                    {
                        entry.Value += Environment.NewLine + line;
                    }
                }
            }

            if (!string.IsNullOrEmpty(searchIndexName))
                logs.Elements().Where(e => e.Value.IndexOf(searchIndexName, StringComparison.OrdinalIgnoreCase) < 0).Remove();
            return logs.ToString();
        }
    }
}
