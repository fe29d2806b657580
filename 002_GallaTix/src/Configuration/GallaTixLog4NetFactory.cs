/*
 * Builds Castle loggers backed by log4net, configured from an embedded log4net config resource.
 * Each Create call applies the stored threshold and log file path to the logger's repository. It
 * then tries to delete an empty default log file left under the web application root. The
 * parameterless constructor takes its level and file from GallaTixConfiguration's static
 * properties at the moment of construction.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Castle.Core.Logging;
using Castle.Services.Logging.Log4netIntegration;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using GallaTix.Common;
using GallaTix.Logging;

namespace GallaTix.Configuration
{
	internal class GallaTixLog4NetFactory : Log4netFactory
	{
		internal Level _loggerLevel;
		internal string _logFile;

		/// <summary>
		/// The values are copied into fields here, so changing the static properties afterwards
		/// does not affect an existing instance.
		/// </summary>
		public GallaTixLog4NetFactory() : this(GallaTixConfiguration.LoggerLevel, GallaTixConfiguration.LogFile)
		{
		}

		public GallaTixLog4NetFactory(Level loggerLevel, string logFile) : base(Common.ResourceUtility.GetResourceStream(typeof(ResourceUtility).Assembly, "GallaTix.Logging.gallatix-log4net.config"))
		{
			_loggerLevel = loggerLevel;
			_logFile = logFile;
		}

		public override Castle.Core.Logging.ILogger Create(string name)
		{
			var log4NetLogger = LogManager.GetLogger(name);
			SetLogLevel(log4NetLogger.Logger.Repository, _loggerLevel);
			SetLogFile(log4NetLogger.Logger.Repository, _logFile);
			DeleteDefaultLogFile();
			return new Log4netLogger(log4NetLogger.Logger, this);
		}

		private void DeleteDefaultLogFile()
		{
			try
			{
				// Any failure, such as having no current HttpContext, is swallowed so that logger
				// creation continues.
				var fullLogPath = HttpContext.Current.Server.MapPath(Path.Combine(HttpRuntime.AppDomainAppVirtualPath, LoggingUtility.LOGFILEPATH));
				if (!File.Exists(fullLogPath))
					return;
				var defaultLogFileInfo = new FileInfo(fullLogPath);
				// Only an empty file that is not the log file currently in use is deleted.
				if (defaultLogFileInfo.Length == 0 && !fullLogPath.Equals(LoggingUtility.GetCurrentLogFileName(), StringComparison.InvariantCultureIgnoreCase))
				{
					File.Delete(fullLogPath);
				}
			}
			catch
			{
			}
		}

		private void SetLogFile(ILoggerRepository repository, string logFile)
		{
			try
			{
				// Only the appender named GallaTix-LogFileAppender is redirected;
				// ActivateOptions is needed for the new path to take effect. If the appender is
				// missing or is not a FileAppender, the exception is swallowed and the file stays
				// unchanged.
				var gallaTixAppender = (FileAppender)repository.GetAppenders().First(x => x.Name.Equals("GallaTix-LogFileAppender"));
				gallaTixAppender.File = logFile;
				gallaTixAppender.ActivateOptions();
			}
			catch
			{
			}
		}

		internal static void SetLogLevel(ILoggerRepository repository, Level level)
		{
			repository.Threshold = level;
		}
	}
}
