/*
 * Logs traces with optional data, sends exception reports tagged by a params string array,
 * serializes objects, records network call timings and sends saved logs.
 */
using System;
using System.Threading.Tasks;

namespace Zalraria.Services.Logger
{
    public interface ILoggerService
    {
        void IdentifySession();
        void Trace(string message, LoggerData loggerData = null, bool cleanPrevious = false);
        Task SendReport(Exception ex, params string[] tags);
        string Serialize(object obj);
        void MeasureNetworkCalls(long elapsedMilis, string httpMethod, string endpoint);
        Task SendSavedLogs();
        void TraceAndDebug(string message, LoggerData loggerData = null);
    }
}
