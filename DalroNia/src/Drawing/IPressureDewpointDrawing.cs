/*
 * Same shape as the atmospheric drawing, except its result setter takes the dewpoint at pressure
 * with ppm volume and scale.
 */
using DalroNia.Models.Bluetooth;

namespace DalroNia.Drawing
{
    public interface IPressureDewpointDrawing : IDrawing
    {
        string DefaultPressureUnit { get; set; }
        string DefaultTemperatureUnit { get; set; }
        void SetDewpoint(string scale, double value);
        void SetPressure(string scale, double value);
        void SetPressureDewpoint(double ppmVolume, double dewPointAtPressure, string dewpointScale);
    }
}
