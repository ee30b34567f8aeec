using DalroNia.Models;

namespace DalroNia.Drawing
{
    public interface IMoistureEquivalentDrawing : IDrawing
    {
        /// <summary>
        /// Shows the given dew point results expressed in the named units.
        /// </summary>
        void SetResults(string units, DewpointValues results);
    }
}
