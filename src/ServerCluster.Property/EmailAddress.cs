/*
 * An email address of a contact with its label and default flag.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Property;

[Serializable]
public class EmailAddress
{
  public string Email { get; set; }
  public string Label { get; set; }
  public bool IsDefault { get; set; }
}
