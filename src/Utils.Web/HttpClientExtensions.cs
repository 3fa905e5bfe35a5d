using System.Net.Http;
using System.Text;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.Utils.Web;

public static class HttpClientExtensions
{
  /// <summary>
  /// Posts the value as a JSON body.
  /// </summary>
  public static Task<HttpResponseMessage> PostAsJsonAsync(this HttpClient client, string requestUri, object value)
  {
    return client.PostAsync(requestUri, new StringContent(value.ToJson(), Encoding.UTF8, "application/json"));
  }

  /// <summary>
  /// Throws HttpRequestException (with the status and body) unless the response is a success.
  /// </summary>
  public static void EnsureSuccessResponse(this HttpResponseMessage response)
  {
    if (!response.IsSuccessStatusCode)
      throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {response.Content.ReadAsStringAsync().Result}");
  }
}
