/*
 * Drawing that shows a set of dewpoint values in given units.
 */
using DalroNia.Models;

namespace DalroNia.Drawing
{
    public interface IMoistureEquivalentDrawing : IDrawing
    {
        void SetResults(string units, DewpointValues results);
    }
}
