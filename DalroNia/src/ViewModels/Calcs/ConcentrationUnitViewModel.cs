/*
 * An Id and display Name pair for one concentration unit choice.
 */
namespace DalroNia.ViewModels.Calcs
{
    public class ConcentrationUnitViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
