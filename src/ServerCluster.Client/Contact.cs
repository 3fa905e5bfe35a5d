#nullable disable
namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// A contact person of the product. ToString gives the formatted name (empty when it has none).
/// </summary>
[Serializable]
public class Contact
{
  public Guid Id { get; set; }
  public string Prefix { get; set; }
  public string FirstName { get; set; }
  public string MiddleName { get; set; }
  public string LastName { get; set; }
  public string Homepage { get; set; }
  public string JobTitle { get; set; }
  public string Comment { get; set; }

  /// <summary>
  /// DateTime.MinValue (or any date not after SqlDateTime.MinValue) means none.
  /// </summary>
  public DateTime Birthday { get; set; }

  public override string ToString()
  {
    return string.Join(" ", new[] { Prefix, FirstName, MiddleName, LastName }.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()));
  }
}
