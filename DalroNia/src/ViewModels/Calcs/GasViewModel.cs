/*
 * A gas choice with its Id, display Name and molecular weight.
 */
namespace DalroNia.ViewModels.Calcs
{
    public class GasViewModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public double MolecularWeight { get; set; }
    }
}
