// Stand-in for Castle's log4net integration, which no registry serves: the logger factory and
// logger that the core's GallaTixLog4NetFactory derives from and creates, handing on to log4net.
using System;
using System.IO;
using Castle.Core.Logging;
using log4net;
using log4net.Config;

namespace Castle.Services.Logging.Log4netIntegration
{
    public class Log4netFactory : AbstractLoggerFactory
    {
        /// <summary>
        /// This constructor configures nothing in this stub, unlike Castle's, which configures
        /// log4net from the log4net.config file, so log4net must be configured some other way, for
        /// example through the stream constructor.
        /// </summary>
        public Log4netFactory()
        {
        }

        /// <summary>Configures log4net from the XML configuration in the stream.</summary>
        public Log4netFactory(Stream configStream)
        {
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(Log4netFactory).Assembly), configStream);
        }

        public override ILogger Create(string name)
        {
            return new Log4netLogger(LogManager.GetLogger(typeof(Log4netFactory).Assembly, name).Logger, this);
        }

        public override ILogger Create(string name, LoggerLevel level)
        {
            throw new NotSupportedException("The level is set in the log4net configuration.");
        }
    }

    /// <summary>A Castle logger writing through a log4net logger.</summary>
    public class Log4netLogger : LevelFilteredLogger
    {
        private readonly log4net.Core.ILogger _logger;
        private readonly Log4netFactory _factory;

        public Log4netLogger(log4net.Core.ILogger logger, Log4netFactory factory) : base(logger.Name, LoggerLevel.Trace)
        {
            _logger = logger;
            _factory = factory;
        }

        public override ILogger CreateChildLogger(string loggerName)
        {
            return _factory.Create(_logger.Name + "." + loggerName);
        }

        protected override void Log(LoggerLevel loggerLevel, string loggerName, string message, Exception exception)
        {
            _logger.Log(typeof(Log4netLogger), ToLevel(loggerLevel), message, exception);
        }

        private static log4net.Core.Level ToLevel(LoggerLevel level)
        {
            switch (level)
            {
                case LoggerLevel.Fatal: return log4net.Core.Level.Fatal;
                case LoggerLevel.Error: return log4net.Core.Level.Error;
                case LoggerLevel.Warn: return log4net.Core.Level.Warn;
                case LoggerLevel.Info: return log4net.Core.Level.Info;
                case LoggerLevel.Debug: return log4net.Core.Level.Debug;
                case LoggerLevel.Trace: return log4net.Core.Level.Trace;
                default: return log4net.Core.Level.Off;
            }
        }
    }
}
