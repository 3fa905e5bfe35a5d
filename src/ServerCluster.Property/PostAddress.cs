#nullable disable
namespace PELDEBEX.ServerCluster.Property;

/// <summary>
/// A postal address; Country and Region hold names. ToString is blank for an empty address.
/// </summary>
[Serializable]
public class PostAddress
{
  public bool IsDefault { get; set; }
  public string Label { get; set; }
  public string Street1 { get; set; }
  public string Street2 { get; set; }
  public string Street3 { get; set; }
  public string Street4 { get; set; }
  public string City { get; set; }
  public string Zip { get; set; }
  public string Region { get; set; }
  public string Country { get; set; }

  public override string ToString()
  {
    return string.Join(", ", new[] { Street1, Street2, Street3, Street4, City, Zip, Region, Country }
      .Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()));
  }
}
