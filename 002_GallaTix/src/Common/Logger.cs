/*
 * Gives static access to the logger that BootStrapper.Initialize resolves from the container.
 */
using GallaTix.UnitTests;

namespace GallaTix.Common
{
    internal static class Logger
    {
        private static IGallaTixLogger _instance; 

        
        internal static IGallaTixLogger Instance
        {
            get
            {
                // Until one is assigned, each read builds a new logger over NullLogger, so
                // messages are dropped.
                if (_instance == null)
                {
                    return new GallaTixLog4NetLogger(new Castle.Core.Logging.NullLogger(),new LoggingInformationCache());
                }

                return _instance;
            }

            set { _instance = value; }
        }
    }
}
