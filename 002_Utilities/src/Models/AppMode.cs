/*
 * Enumerates whether the app offers one mode or both, and which is default.
 */
namespace SelveVan.Fe2.Desktop.Models
{
    public enum AppMode
    {
        OnlyFe2,
        OnlyContainer,
        Fe2DefaultAndContainer,
        ContainerDefaultAndFe2
    }
}
