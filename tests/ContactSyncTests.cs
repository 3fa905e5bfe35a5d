/*
 * Runs the contact refresh service three times against the StandIn server and checks the product
 * store and the server's people after each pass. The account is written to accounts.json and the
 * seed is posted before the composition is built, and two product contacts are saved before the
 * first pass. Between passes the test edits one side. First it changes a phone at Google and
 * deletes a contact in the product. Then it renames a person at Google after writing a sync token
 * the server refuses into the stored sync info. ProductContacts and People read each side without
 * removed or deleted entries.
 */
using Newtonsoft.Json.Linq;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// The contact refresh component of an account, as the composition's component factory
/// makes it, against the stand-in: contacts both ways, the matching pair linked, the product's
/// group, a Google edit and a product delete, and a full load after a bad sync token.
/// </summary>
[Collection("StandIn")]
public class ContactSyncTests(StandIn standIn)
{
  /// <summary>
  /// Base64 image bytes, used as Dave's photo in the product and as Carol's photoBytes in the seed.
  /// </summary>
  private const string Photo = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==";

  [Fact]
  public async Task ContactsSyncBothWaysThenCarryEditsAndDeletesAndABadTokenLoadsAll()
  {
    // A new folder per run; it is created before accounts.json is written into it.
    AppSettings.DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    Directory.CreateDirectory(AppSettings.DataFolder);
    var account = new GoogleAccount
    {
      Id = Guid.NewGuid(), OwnerId = Guid.NewGuid(), Version = 1, EmailAddress = "anna@example.com",
      Token = new GoogleAccountToken { Id = Guid.NewGuid(), RefreshToken = "refresh-anna" }
    };
    var config = account.Config.ContactSyncConfig;
    // Chained assignments switch on every direction, both from Google and from the product.
    config.IsEnabled = config.IsSyncAddFromExternal = config.IsSyncUpdateFromExternal = config.IsSyncDeleteFromExternal = true;
    config.IsSyncAddFromJalneLix = config.IsSyncUpdateFromJalneLix = config.IsSyncDeleteFromJalneLix = true;
    config.DefaultCountryCode = "DE";
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), new[] { account }.ToJson());
    await standIn.Seed(Seed());
    var app = new BackEndComposition();
    var robert = Contact(account, "Robert", "Builder", "bob@example.com");
    robert.Contact.Homepage = "https://robert.example/";
    // Zip 123456 with the country Germany is expected at Google as the postal code 123-456, and
    // back in the product as 123456 with Street4 kept.
    robert.PostAddresses.Add(new PostAddress { Street1 = "5 Hill Rd", Street4 = "Building 4", City = "Berlin", Zip = "123456", Country = "Germany", IsDefault = true });
    await app.Contacts.Save(robert, null, null);
    // Dave is saved with the photo bytes as the third argument of Save.
    var dave = await app.Contacts.Save(Contact(account, "Dave", "Product", "dave@example.com"), null, Convert.FromBase64String(Photo));

    await Run(app, account);
    var product = await ProductContacts(app, account);
    // Bob at Google and Robert in the product share an email and end up as one contact on each
    // side, so the pair is linked, not duplicated.
    Assert.Equal(new[] { "bob@example.com", "carol@client.example", "dave@example.com" }, product.Select(e => e.EmailAddresses.Single().Email).OrderBy(e => e));
    var carol = product.Single(e => e.Contact.FirstName == "Carol");
    // Carol's photo is compared byte for byte with the seeded photoBytes.
    Assert.Equal(Photo, Convert.ToBase64String(await app.Contacts.GetPhoto(carol.Contact.Id)));
    // The seed's region IL is expected as Illinois, and the country name is kept.
    Assert.Equal(("United States", "Illinois"), (carol.PostAddresses.Single().Country, carol.PostAddresses.Single().Region));
    var people = await People();
    Assert.Equal(new[] { "bob@example.com", "carol@client.example", "dave@example.com" }, people.Select(e => (string)e["emailAddresses"][0]["value"]).OrderBy(e => e));
    // The product's group has to exist at Google after the first pass, and its resourceName is
    // taken from the state.
    var group = (string)(await standIn.State())["accounts"][0]["contactGroups"].Single(e => (string)e["name"] == ContactGroupName.JALNELIX_GROUP)["resourceName"];
    var davePerson = people.Single(e => (string)e["emailAddresses"][0]["value"] == "dave@example.com");
    // Dave's photo is expected at Google with the source type CONTACT.
    Assert.Equal("CONTACT", (string)davePerson["photos"][0]["metadata"]["source"]["type"]);
    Assert.Contains(group, davePerson["memberships"].Select(e => (string)e["contactGroupMembership"]["contactGroupResourceName"]));
    Assert.Equal("123-456", (string)people.Single(e => (string)e["emailAddresses"][0]["value"] == "bob@example.com")["addresses"][0]["postalCode"]);

    // people/c1001 is Bob's seeded resource name. His phone is replaced at Google through the API
    // the service uses.
    var bob = await app.ContactApi.Get(account.Token.Id, "people/c1001");
    bob.PhoneNumbers = new List<global::Google.Apis.PeopleService.v1.Data.PhoneNumber> { new() { Value = "+49 30 7654321", Type = "mobile" } };
    await app.ContactApi.Update(account.Token.Id, bob);
    // Deleting Dave in the product gives the second pass a product-side deletion to carry to
    // Google.
    await app.Contacts.Delete(dave.Contact.Id);
    await Run(app, account);
    var bobInProduct = (await ProductContacts(app, account)).Single(e => e.EmailAddresses[0].Email == "bob@example.com");
    var bobPhone = bobInProduct.PhoneNumbers.Single();
    // The homepage, set only in the product, survives the Google edit of the same contact.
    Assert.Equal("https://robert.example/", bobInProduct.Contact.Homepage);
    // The address went out with its postal code as "123-456" and keeps its Street4 on the way back.
    Assert.Equal(("123456", "Building 4"), (bobInProduct.PostAddresses.Single().Zip, bobInProduct.PostAddresses.Single().Street4));
    // +49 30 7654321 is expected as country code 49, area code 30 and local number 7654321.
    Assert.Equal(("49", "30", "7654321"), (bobPhone.CountryCode, bobPhone.AreaCode, bobPhone.LocalNumber));
    // Dave is gone from Google after the product-side delete.
    Assert.DoesNotContain(await People(), e => (string)e["emailAddresses"][0]["value"] == "dave@example.com");
    // No change since a sync token: Google leaves the connections out of its answer.
    var all = await app.ContactApi.LoadAllHeaders(account.Token.Id, null);
    Assert.Empty((await app.ContactApi.LoadAllHeaders(account.Token.Id, all.NextSyncToken)).Data);

    // The contact sync info is stored under this key. A token the server will refuse is written
    // into it before the rename at Google.
    var key = "GOOGLE_CONTACT_" + account.EmailAddress;
    var info = (await app.Store.GetPersistentData(key)).Data.FromJson<GoogleContactSyncInfo>();
    info.ExternalSyncHeaderInfo.NextSyncToken = "ppl-bad-token";
    await app.Store.UpdatePersistentData(key, info.ToJson());
    // people/c1002 is Carol's seeded resource name.
    var carolPerson = await app.ContactApi.Get(account.Token.Id, "people/c1002");
    carolPerson.Names[0].GivenName = "Caroline";
    await app.ContactApi.Update(account.Token.Id, carolPerson);
    await Run(app, account);
    product = await ProductContacts(app, account);
    // Only the two live contacts remain, and the rename still arrives although the stored token
    // was bad.
    Assert.Equal(new[] { "Caroline", "Robert" }, product.Select(e => e.Contact.FirstName).OrderBy(e => e));
    // Carol's organization, taken in once and edited at Google since, stays one company name.
    Assert.Equal(new[] { "Kaisha KK" }, await app.Contacts.GetCompanyNames(product.Single(e => e.Contact.FirstName == "Caroline").Contact.Id));
    // Google holds two live people: Dave was deleted, and Bob and Carol remain.
    Assert.Equal(2, (await People()).Count);
    // The bad token is replaced by the one the pass obtained.
    Assert.NotEqual("ppl-bad-token", (await app.Store.GetPersistentData(key)).Data.FromJson<GoogleContactSyncInfo>().ExternalSyncHeaderInfo.NextSyncToken);
  }

  /// <summary>
  /// A new component from the factory for each pass, run once and then disposed.
  /// </summary>
  private static async Task Run(BackEndComposition app, GoogleAccount account)
  {
    var component = app.ComponentFactory.CreateGoogleAccountContactRefreshService(account);
    await component.Run(null, CancellationToken.None);
    await component.Dispose();
  }

  private static async Task<List<ContactLong>> ProductContacts(BackEndComposition app, GoogleAccount account)
  {
    var headers = await app.Contacts.LoadAllHeaders(account.OwnerId, DateTime.MinValue);
    var contacts = new List<ContactLong>();
    foreach (var header in headers.Where(e => !e.IsRemoved)) contacts.Add(await app.Contacts.Get(header.Id));
    return contacts;
  }

  private async Task<List<JToken>> People()
  {
    // Deleted people stay in the state with metadata.deleted set to true. The null-conditional
    // chain keeps people that have no metadata.
    return (await standIn.State())["accounts"][0]["people"].Where(e => e["metadata"]?["deleted"]?.Value<bool>() != true).ToList();
  }

  /// <summary>
  /// Each contact has one default Work email, which the test uses to find and pair contacts.
  /// </summary>
  private static ContactLong Contact(GoogleAccount account, string first, string last, string email)
  {
    return new ContactLong
    {
      Contact = new Contact { FirstName = first, LastName = last },
      OwnerEntity = new Object.Entity(Object.EntityType.User, account.OwnerId),
      EmailAddresses = { new EmailAddress { Email = email, Label = "Work", IsDefault = true } }
    };
  }

  /// <summary>
  /// The $$ raw string makes {{Photo}} the interpolation, so single braces stay literal JSON. The
  /// seed has clients and one account but no hub entry.
  /// </summary>
  private static JObject Seed() => JObject.Parse($$"""
    {
      "clients": [ { "clientId": "local-client-id", "clientSecret": "local-client-secret" } ],
      "accounts": [ { "email": "anna@example.com", "name": "Anna", "refreshToken": "refresh-anna", "people": [
        { "resourceName": "people/c1001", "names": [ { "givenName": "Bob", "familyName": "Builder" } ],
          "emailAddresses": [ { "value": "bob@example.com", "type": "work" } ],
          "phoneNumbers": [ { "value": "+49 30 1234567", "type": "mobile" } ] },
        { "resourceName": "people/c1002", "names": [ { "givenName": "Carol", "familyName": "Client" } ],
          "emailAddresses": [ { "value": "carol@client.example", "type": "work" } ], "photoBytes": "{{Photo}}", "organizations": [ { "name": "Kaisha KK" } ],
          "addresses": [ { "streetAddress": "1 Main St", "city": "Springfield", "region": "IL", "country": "United States", "countryCode": "US" } ] } ] } ]
    }
    """);
}
