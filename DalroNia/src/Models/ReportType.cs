namespace DalroNia.Models
{
    /// <summary>
    /// 0.- Device Details
	//1.- Data
    /// </summary>
    public enum ReportType
    {
        DeviceDetails,
        Data,
        /// <summary>
        /// Values follow declaration order from zero, so inserting an entry shifts later numbers.
        /// </summary>
        DataExcel,
        DeviceDetailsPdf,
    }
}
