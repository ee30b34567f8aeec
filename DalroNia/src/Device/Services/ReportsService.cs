/*
 * Builds device reports by posting either a report data object or a raw XML string to the matching
 * report endpoint. Before each post it sets the base service's auth mode, retry count and timeout.
 * It returns only the data carried in the response.
 */
using DalroNia.Common.Reports;
using DalroNia.Services;
using System.IO;
using System.Threading.Tasks;

namespace DalroNia.Device.Services
{
    public class ReportsService : WebBaseService, IReportsService
    {
        public async Task<Stream> CreateDeviceDetailsReport(DeviceDetailsReportData request)
        {
            // These base-class settings are assigned again on every call, so each request uses no
            // authentication, makes no retries and has a 60000 timeout, whatever an earlier call
            // left behind.
            AuthMode = AuthMode.None;
            Retries = 0;
            TimeOut = 60000;
            return (await Post<Stream, DeviceDetailsReportData>("reports/devicedetailsreport", request)).Data;
        }

        public async Task<Stream> CreateDeviceDataReport(string xml)
        {
            AuthMode = AuthMode.None;
            Retries = 0;
            TimeOut = 60000;
            return (await PostXml<Stream>("reports/devicedatareport", xml)).Data;
        }
    }
}
