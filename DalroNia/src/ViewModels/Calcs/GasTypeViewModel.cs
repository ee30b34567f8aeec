/*
 * An Id and display Name pair for one gas type choice.
 */
namespace DalroNia.ViewModels.Calcs
{
    public class GasTypeViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
