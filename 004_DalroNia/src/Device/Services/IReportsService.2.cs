using System.IO;
using System.Threading.Tasks;
using DalroNia.Common.Reports;

namespace DalroNia.Device.Services
{
    /// <summary>
    /// Builds report documents as streams, one from collected instrument details and one from
    /// stored data supplied as XML text.
    /// </summary>
    public interface IReportsService
    {
        Task<Stream> CreateDeviceDetailsReport(DeviceDetailsReportData request);
        Task<Stream> CreateDeviceDataReport(string xml);
    }
}
