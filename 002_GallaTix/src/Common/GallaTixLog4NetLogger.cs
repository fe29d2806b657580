/*
 * Adapts a Castle ILogger to the IGallaTixLogger interface, checking the matching level flag
 * before each write so disabled levels are skipped. Exceptions are logged at error level as one
 * text built from the whole inner-exception chain. The logging information cache is only stored
 * and exposed here, for other code to read.
 */
using System;
using Castle.Core.Logging;
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.UnitTests;

namespace GallaTix.Common
{
	internal class GallaTixLog4NetLogger : IGallaTixLogger, GallaTix.Configuration.IGlobalService, IGallaTixOverridable
	{
        public ILoggingInformationCache LoggingInformationCache
	    {
	        get; set;
	    }

		private readonly ILogger _logger = new NullLogger();
			

        public GallaTixLog4NetLogger(ILogger logger, ILoggingInformationCache loggingInformationCache)
        {
            LoggingInformationCache = loggingInformationCache;
            _logger = logger;
        }
	    public void Warn(string message)
		{
			if (_logger.IsWarnEnabled)
			{
				_logger.Warn(message);
			}
		}

	    public void Debug(string message)
	    {
	        if (_logger.IsDebugEnabled)
	        {
	            _logger.Debug(message);
	        }
	    }

	    public void Info(string message)
	    {
	        if (_logger.IsInfoEnabled)
	        {
	            _logger.Info(message);
	        }
	    }

	    public void Exception(Exception exception)
	    {
	        // Any exception from formatting or writing is swallowed, so this method does not throw
	        // to its caller.
	        try
	        {
                if (_logger.IsErrorEnabled)
                {
                    _logger.Error(PrintExceptions(exception));
                }
	        }
	        catch
	        {
	            
	        }
	    }

    	public bool IsDebugEnabled
	    {
	        get { return _logger.IsDebugEnabled; }

            set
            {
                
            }
	    }

	    /// <summary>
	    /// Recurses down InnerException, outermost first. For example, an exception with two nested
	    /// inner exceptions yields three message and stack-trace entries joined by newlines.
	    /// </summary>
	    private static string PrintExceptions(Exception exception)
	    {
            var result = string.Format("Message: {0} StackTrace: {1}", exception.Message, exception.StackTrace);
            if(exception.InnerException != null)
            {
                result += Environment.NewLine + PrintExceptions(exception.InnerException);
            }

            return result;
	    }

	    public void Fatal(string message)
	    {
	        if (_logger.IsFatalEnabled)
	        {
	            _logger.Fatal(message);
	        }
	    }
	}
}
