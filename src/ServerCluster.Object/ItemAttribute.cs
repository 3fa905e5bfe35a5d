namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// Names the table a class is stored in.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ItemAttribute : Attribute
{
  public ItemAttribute(string name, bool Revision = true)
  {
    Name = name;
    this.Revision = Revision;
  }

  public string Name { get; }
  public bool Revision { get; }
}
