/*
 * Plain Id and name pair for a pressure unit choice.
 */
namespace DalroNia.ViewModels.Calcs
{
    public class PressureUnitViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
