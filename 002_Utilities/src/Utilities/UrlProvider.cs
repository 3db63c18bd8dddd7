/*
 * Maps the configured start page to a URL by appending a hash-bang route to the base URL as-is;
 * for example, base B with Queues gives "B/#!/main/queues".
 */
using System;
using SelveVan.Fe2.Desktop.Models;

namespace SelveVan.Fe2.Desktop.Utilities;

internal class UrlProvider
{
    public static string GetStartPageUrl(Settings settings)
    {
        var baseUrl = settings.Url;
        // An enum value without an arm here throws, so a new StartPage member also needs a route
        // here.
        return settings.View.StartPage switch
        {
            StartPage.Default => baseUrl,
            StartPage.Queues => $"{baseUrl}/#!/main/queues",
            StartPage.ManualAlarm => $"{baseUrl}/#!/main/alarm/?mode=ALARM",
            StartPage.FireStationTableau => $"{baseUrl}/#!/main/wache/?tab=TABLEAU",
            _ => throw new NotImplementedException($"Unhandled start page type {settings.View.StartPage}")
        }; 
    }
}
