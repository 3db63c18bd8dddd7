/*
 * Two values naming a single mode: Fe2 or Container.
 */
namespace SelveVan.Fe2.Desktop.Models
{
    public enum CurrentAppMode
    {
        Fe2,
        Container
    }
}
