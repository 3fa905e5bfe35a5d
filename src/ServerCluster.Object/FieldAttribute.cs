namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Names the column a field or property is stored in.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class FieldAttribute : Attribute
{
  public FieldAttribute(string name)
  {
    Name = name;
  }

  public string Name { get; }
}
