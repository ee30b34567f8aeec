/*
 * Declares the two report requests, each of which returns the generated report as a stream.
 */
using DalroNia.Common.Reports;
using System.IO;
using System.Threading.Tasks;

namespace DalroNia.Device.Services
{
    public interface IReportsService
    {
        Task<Stream> CreateDeviceDetailsReport(DeviceDetailsReportData request);

        Task<Stream> CreateDeviceDataReport(string xml);
    }
}
