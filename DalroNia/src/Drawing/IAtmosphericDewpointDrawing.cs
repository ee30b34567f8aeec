/*
 * Atmospheric dewpoint drawing that takes dewpoint and pressure inputs with their scales and
 * displays ppm volume and dewpoint.
 */
namespace DalroNia.Drawing
{
    public interface IAtmosphericDewpointDrawing : IDrawing
    {
        string DefaultPressureUnit { get; set; }
        string DefaultTemperatureUnit { get; set; }
        void SetDewpoint(string scale, double value);
        void SetPressure(string scale, double value);
        void SetAtmosphericDewpoint(double ppmVolume, double dewPointAtAtmospheric, string dewpointScale);
    }
}
