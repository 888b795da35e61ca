/*
 * Holds one HttpClient, created once by the static constructor and shared by every user of the
 * property.
 */
namespace LorreVex.Report.API.Application;

public static class HttpClientHolder
{
    public static HttpClient HttpClient { get; }
    static HttpClientHolder()
    {
        HttpClient = new HttpClient();
    }
}
