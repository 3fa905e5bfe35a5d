/*
 * Looks up countries and US or Canadian regions by name or code, comparing case-insensitively
 * after trimming the input. One shared instance is built lazily on the first GetWorldData call. It
 * takes the country list from the system's specific cultures and the regions from parsing
 * RegionData, and lookups only read these lists.
 */
using System.Globalization;

#nullable disable
namespace PELDEBEX.ServerCluster.Property;

/// <summary>
/// Countries (from the system's region data) and the regions of the US and Canada, by name or code.
/// Unknown or null input gives null.
/// </summary>
public class World
{
  /// <summary>
  /// Countries are separated by ';', each as a code, ':' and comma-separated code=name pairs; the
  /// constructor splits on these characters, so names must not contain them.
  /// </summary>
  private const string RegionData =
    "US:AL=Alabama,AK=Alaska,AZ=Arizona,AR=Arkansas,CA=California,CO=Colorado,CT=Connecticut,DE=Delaware,DC=District of Columbia," +
    "FL=Florida,GA=Georgia,HI=Hawaii,ID=Idaho,IL=Illinois,IN=Indiana,IA=Iowa,KS=Kansas,KY=Kentucky,LA=Louisiana,ME=Maine," +
    "MD=Maryland,MA=Massachusetts,MI=Michigan,MN=Minnesota,MS=Mississippi,MO=Missouri,MT=Montana,NE=Nebraska,NV=Nevada," +
    "NH=New Hampshire,NJ=New Jersey,NM=New Mexico,NY=New York,NC=North Carolina,ND=North Dakota,OH=Ohio,OK=Oklahoma,OR=Oregon," +
    "PA=Pennsylvania,RI=Rhode Island,SC=South Carolina,SD=South Dakota,TN=Tennessee,TX=Texas,UT=Utah,VT=Vermont,VA=Virginia," +
    "WA=Washington,WV=West Virginia,WI=Wisconsin,WY=Wyoming;" +
    "CA:AB=Alberta,BC=British Columbia,MB=Manitoba,NB=New Brunswick,NL=Newfoundland and Labrador,NS=Nova Scotia," +
    "NT=Northwest Territories,NU=Nunavut,ON=Ontario,PE=Prince Edward Island,QC=Quebec,SK=Saskatchewan,YT=Yukon";

  /// <summary>
  /// Lazy builds the World on first use, in its default thread mode, so concurrent first calls
  /// still produce one instance.
  /// </summary>
  private static readonly Lazy<World> Instance = new Lazy<World>(() => new World());
  private readonly IList<Country> m_countries;
  private readonly IDictionary<string, IList<Region>> m_regions;

  private World()
  {
    // Cultures whose name RegionInfo rejects are dropped; many cultures share a region (en-US,
    // es-US), so grouping by ISO2 keeps one country each, named by the first culture's English
    // name.
    m_countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
      .Select(e => { try { return new RegionInfo(e.Name); } catch (ArgumentException) { return null; } })
      .Where(e => e != null && e.TwoLetterISORegionName.Length == 2)
      .GroupBy(e => e.TwoLetterISORegionName.ToUpperInvariant())
      .Select(e => new Country { ISO2 = e.Key, Name = e.First().EnglishName })
      .ToList();
    // Keys compare ignoring case, so "us" finds the US list.
    m_regions = RegionData.Split(';').Select(e => e.Split(':')).ToDictionary(e => e[0],
      e => (IList<Region>)e[1].Split(',').Select(r => r.Split('=')).Select(r => new Region { Code = r[0], Name = r[1] }).ToList(),
      StringComparer.OrdinalIgnoreCase);
  }

  public static World GetWorldData()
  {
    return Instance.Value;
  }

  public Country GetCountryByName(string name)
  {
    // Compares against the English name, so a localized country name finds nothing.
    return m_countries.FirstOrDefault(e => string.Equals(e.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
  }

  public Country GetCountryByCode(string iso2)
  {
    return m_countries.FirstOrDefault(e => string.Equals(e.ISO2, iso2?.Trim(), StringComparison.OrdinalIgnoreCase));
  }

  public Region GetRegionByCountryCodeAndName(string countryCode, string name)
  {
    return Regions(countryCode).FirstOrDefault(e => string.Equals(e.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
  }

  public Region GetRegionByCountryCodeAndCode(string countryCode, string code)
  {
    return Regions(countryCode).FirstOrDefault(e => string.Equals(e.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
  }

  private IList<Region> Regions(string countryCode)
  {
    // A null or unknown code gives an empty list, so both region lookups return null; e.g. (" us
    // ", "ny") trims to "us", finds the US list and matches code NY, New York.
    return countryCode != null && m_regions.TryGetValue(countryCode.Trim(), out var regions) ? regions : new List<Region>();
  }

  public class Country
  {
    public string ISO2 { get; set; }
    public string Name { get; set; }
  }

  public class Region
  {
    public string Code { get; set; }
    public string Name { get; set; }
  }
}
