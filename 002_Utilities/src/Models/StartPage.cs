/*
 * Pages the main window can open first; UrlProvider turns each one into a URL.
 */
namespace SelveVan.Fe2.Desktop.Models
{
    public enum StartPage
    {
        Default,
        Queues,
        ManualAlarm,
        FireStationTableau
    }
}
