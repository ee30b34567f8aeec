/*
 * Writes a single diagnostic message line to an implementation-chosen output.
 */
namespace DalroNia.Services
{
    public interface IDiagnosticsService
    {
        void WriteLine(string message);
    }
}
