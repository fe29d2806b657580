/*
 * Logger contract, marked as a global and overridable service: one string method per severity, an
 * exception overload, a settable debug flag and a read-only cache of logging information.
 */
using GallaTix.Configuration;
using GallaTix.Extensions;
using GallaTix.UnitTests;

namespace GallaTix.Common
{
    public interface IGallaTixLogger : IGlobalService, IGallaTixOverridable
    {
        void Warn(string message);
        void Debug(string message);
        bool IsDebugEnabled { get; set; }
        void Info(string message);
        void Fatal(string message);
        ILoggingInformationCache LoggingInformationCache { get; }
        void Exception(System.Exception exception);
    }
}
