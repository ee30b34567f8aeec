using DalroNia.Common.Reports;
using System.IO;
using System.Threading.Tasks;

namespace DalroNia.Device.Services
{
    public interface IReportsService
    {
        /// <summary>
        /// Returns the converted document stream, which the caller disposes.
        /// </summary>
        Task<Stream> CreateDeviceDetailsReport(DeviceDetailsReportData request);

        Task<Stream> CreateDeviceDataReport(string xml);
    }
}
