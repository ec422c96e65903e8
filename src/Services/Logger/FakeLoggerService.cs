/*
 * Stands in for the logger without storing or sending anything. Both trace methods only push the
 * message into the main map view model's LoggerServiceText. FlushLogs resets
 * AppSettings.BreadcrumbList, the send methods just wait half a second, and Serialize returns a
 * dash.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;

namespace Zalraria.Services.Logger
{
    public class FakeLoggerService : ILoggerService
    {
        //Properties
        public string AppVersionUnifiedFormat => "Test version";
        // PUBLIC METHODS ============================================================
        public void IdentifySession()
        {
        }

        public void Trace(string message, LoggerData loggerData = null, bool cleanPrevious = false)
        {
            Locator.Instance.Resolve<MainMapViewModel>().LoggerServiceText = message;
        }

        public void TraceAndDebug(string message, LoggerData loggerData = null)
        {
            Locator.Instance.Resolve<MainMapViewModel>().LoggerServiceText = message;
        }

        public void FlushLogs()
        {
            // Serializing an empty list stores the JSON text [], which LoggerService.SendSavedLogs
            // reads back as a zero-count list, so it sends no report.
            AppSettings.BreadcrumbList = JsonConvert.SerializeObject(new List<Breadcrumb>());
        }

        public async Task SendReport(Exception ex, params string[] tags)
        {            
            await Task.Delay(500);
        }

        public void MeasureNetworkCalls(long elapsedMilis, string httpMethod, string endpoint)
        {
        }

        public string Serialize(object obj)
        {
            return "-";
        }

        public async Task SendSavedLogs()
        {
            await Task.Delay(500);
        }
    }
}
