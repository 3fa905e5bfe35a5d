using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using Google.Apis.PeopleService.v1.Data;
using Google.Apis.Util;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Web;
using EmailAddress = PELDEBEX.ServerCluster.Property.EmailAddress;
using PhoneNumber = PELDEBEX.ServerCluster.Property.PhoneNumber;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Maps contacts between the internal contact model and People API persons in both directions.
    /// Call Init before either convert method, because both read settings from the account it
    /// stores.
    /// </summary>
    public class GoogleContactSyncEngineConvertService : DefaultSyncEngineConvertService<JalneLixContact, GoogleContact>, IGoogleContactSyncEngineConvertService
    {
        private GoogleAccount _account;

        /// <summary>
        /// Homepage values in this set are treated as empty when writing to the external person.
        /// They are matched case-insensitively after trimming, so an existing homePage URL holding
        /// one of them is removed rather than overwritten.
        /// </summary>
        private readonly ISet<string> _commonRenamedHomepages =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "http://www.linkedin.com/in/",
                "http://www.twitter.com/",
                "www.facebookcorp.com",
                "https://homepage-placeholder-1.example/",
                "https://homepage-placeholder-2.example/",
                "https://homepage-placeholder-3.example/"
            };

        /// <summary>
        /// The base class must be initialised first. The cast throws if the account is not a
        /// GoogleAccount.
        /// </summary>
        public override async Task Init(AccountBase account)
        {
            await base.Init(account);

            _account = (GoogleAccount)account;
        }

        /// <summary>
        /// Builds or updates an internal contact from an external person. Each email, phone or
        /// address list is written only when the person has that list. A null list leaves the
        /// existing internal entries untouched, while an empty list clears them through the
        /// positional merges.
        /// </summary>
        public override async Task<JalneLixContact> ConvertExternalToJalneLix(GoogleContact externalEntity,
            JalneLixContact? jalneLixEntity = null)
        {
            await Task.CompletedTask;

            // External checks
            if (externalEntity == null)
                throw new ArgumentNullException(nameof(externalEntity));

            if (externalEntity.Contact == null)
                throw new ArgumentOutOfRangeException(nameof(externalEntity), $"{nameof(Person)} cannot be null");

            // Local
            var ownerId = _account.OwnerId;
            // Used to parse external phone numbers that carry no country prefix.
            var defaultCountryCode = _account.Config.ContactSyncConfig.DefaultCountryCode;

            // Assigning entity
            if (jalneLixEntity?.ContactLong == null)
            {
                // A new contact is created only when none was given or it has no ContactLong. It
                // is owned by the account owner as a user entity.
                var contactLong = new ContactLong
                {
                    Contact = new Contact(),
                    OwnerEntity = new PELDEBEX.ServerCluster.Object.Entity(EntityType.User, ownerId),
                    BusinessEntities = new List<PELDEBEX.ServerCluster.Object.Entity>()
                };

                jalneLixEntity = new JalneLixContact { ContactLong = contactLong };
            }

            // Start mapping
            var person = externalEntity.Contact;

            // Set Name
            var mainName = person.GetMainName();
            // The names are trimmed, but the prefix is copied as it is.
            jalneLixEntity.ContactLong!.Contact!.LastName = mainName.FamilyName?.Trim();
            jalneLixEntity.ContactLong.Contact.FirstName = mainName.GivenName?.Trim();
            jalneLixEntity.ContactLong.Contact.MiddleName = mainName.MiddleName?.Trim();
            jalneLixEntity.ContactLong.Contact.Prefix = mainName.HonorificPrefix;

            // Set Birthday
            jalneLixEntity.ContactLong.Contact.Birthday = person.GetBirthday();

            // Set Homepage
            jalneLixEntity.ContactLong.Contact.Homepage = person.GetHomePage();

            // Set JobTitle
            jalneLixEntity.ContactLong.Contact.JobTitle = person.GetJobTitle();

            // Map company names
            if (person.Organizations != null)
                foreach (var org in person.Organizations)
                {
                    // Company names are appended to the contact's existing list and not replaced.
                    // Blank names are skipped.
                    if (!string.IsNullOrWhiteSpace(org.Name)) jalneLixEntity.CompanyNames.Add(org.Name!);
                }

            // Set Comment
            jalneLixEntity.ContactLong.Contact.Comment = person.Biographies?.FirstOrDefault()?.Value;

            // Mapping email
            var addedEmailSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (person.EmailAddresses != null)
            {
                // If no email is flagged primary, the first one kept becomes the default.
                // Otherwise each email's own primary flag decides.
                var hasPrimary = person.EmailAddresses.Any(x => x.Metadata?.Primary == true);
                var emails = new List<EmailAddress>();

                foreach (var email in person.EmailAddresses)
                {
                    // Values are compared case-insensitively. A repeated address is not added
                    // again, but if the repeat is primary it marks the first copy as default. This
                    // can leave more than one default.
                    if (addedEmailSet.Contains(email.Value!))
                    {
                        // For duplicate contacts merge from multiple sources
                        if (email.Metadata?.Primary == true)
                        {
                            var existEmail = emails.SingleOrDefault(e => StringUtils.EqualsInvariant(e.Email, email.Value));
                            if (existEmail != null)
                            {
                                existEmail.IsDefault = true;
                            }
                        }
                    }
                    else
                    {
                        // Example: if the emails are a, b and c with none primary, a becomes the
                        // default. If b is primary, only b does.
                        var isDefault = !hasPrimary ? emails.Count == 0 : email.Metadata?.Primary == true;
                        var label = ConvertToJalneLixLabel(email.Type);

                        emails.Add(new EmailAddress { Label = label, Email = email.Value, IsDefault = isDefault });
                        addedEmailSet.Add(email.Value!);
                    }
                }

                // Entries are matched by position, not by value, so ordering from the source
                // decides which stored entry is updated.
                MergeEmailAddress(jalneLixEntity.ContactLong.EmailAddresses, emails);
            }

            // Mapping phone
            if (person.PhoneNumbers != null)
            {
                var hasPrimary = person.PhoneNumbers.Any(x => x.Metadata?.Primary == true);
                var phones = new List<PhoneNumber>();

                foreach (var gphone in person.PhoneNumbers)
                {
                    // This follows the same first-or-primary rule as the emails, but duplicates
                    // are not removed here.
                    var isDefault = !hasPrimary ? phones.Count == 0 : gphone.Metadata.IsPrimary();
                    var label = ConvertToJalneLixPhoneLabel(gphone.Type);
                    // Splits the number into country, area, local and extension parts, using the
                    // account's default country when the number has none.
                    var phone = ParseExternalPhone(defaultCountryCode, gphone.Value!);

                    phone.IsDefault = isDefault;
                    phone.Label = label;
                    // SMS support is derived only from the label.
                    phone.IsSupportSMS = PhoneNumberUtil.IsSupportSMS(label);

                    phones.Add(phone);
                }

                MergePhoneNumber(jalneLixEntity.ContactLong.PhoneNumbers, phones);
            }

            // Mapping address
            if (person.Addresses != null)
            {
                var hasPrimary = person.Addresses.Any(x => x.Metadata?.Primary == true);
                var addresses = new List<PostAddress>();

                foreach (var gPostalAddress in person.Addresses)
                {
                    var isDefault = !hasPrimary ? addresses.Count == 0 : gPostalAddress.Metadata.IsPrimary();
                    var label = ConvertToJalneLixLabel(gPostalAddress.Type);
                    // Hyphens are stripped, so "123-456" is stored as "123456". The hyphen is
                    // added back only on export.
                    var zip = !string.IsNullOrEmpty(gPostalAddress.PostalCode)
                        ? gPostalAddress.PostalCode.Replace("-", "")
                        : null;
                    // The external country code (Country when there is none) and region hold
                    // codes, and these are converted to names. An unknown code gives null.
                    var countryName = ConvertBack(gPostalAddress.CountryCode ?? gPostalAddress.Country);
                    var regionName = ConvertBack(gPostalAddress.CountryCode ?? gPostalAddress.Country, gPostalAddress.Region);
                    var address = new PostAddress
                    {
                        IsDefault = isDefault,
                        Label = label,
                        Country = countryName,
                        Region = regionName,
                        City = gPostalAddress.City,
                        Street1 = gPostalAddress.StreetAddress,
                        Zip = zip,
                        Street2 = gPostalAddress.ExtendedAddress,
                        Street3 = gPostalAddress.PoBox
                    };

                    // The external address has no field for Street4. A stored address matching on
                    // every other field keeps its Street4, so a round trip does not lose it.
                    var matchAddr =
                        jalneLixEntity.ContactLong.PostAddresses.FirstOrDefault(x => IsMatchWith(x, gPostalAddress));

                    if (matchAddr != null)
                    {
                        address.Street4 = matchAddr.Street4;
                    }

                    addresses.Add(address);
                }

                MergePostAddress(jalneLixEntity.ContactLong.PostAddresses, addresses);
            }

            // Mapping photo
            jalneLixEntity.PhotoBytes = externalEntity.PhotoBytes;

            return jalneLixEntity;
        }

        /// <summary>
        /// Writes an internal contact onto a new or existing external person. Names, emails, phones
        /// and addresses are replaced wholesale, while other person fields stay as they are.
        /// </summary>
        public override async Task<GoogleContact> ConvertJalneLixToExternal(JalneLixContact jalneLixEntity,
            GoogleContact? externalEntity = null)
        {
            await Task.CompletedTask;

            // Jalnelix checks
            if (jalneLixEntity == null)
                throw new ArgumentNullException(nameof(jalneLixEntity));

            if (jalneLixEntity.ContactLong == null)
                throw new ArgumentOutOfRangeException(nameof(jalneLixEntity), $"{nameof(Contact)} cannot be null");

            // Assigning entity
            externalEntity ??= new GoogleContact();

            // Start tracking
            var person = externalEntity.Contact;

            // Set Name
            var mainName = person.GetMainName();
            mainName.GivenName = jalneLixEntity.ContactLong.Contact!.FirstName;
            mainName.FamilyName = jalneLixEntity.ContactLong.Contact.LastName;
            mainName.MiddleName = jalneLixEntity.ContactLong.Contact.MiddleName;
            mainName.HonorificPrefix = jalneLixEntity.ContactLong.Contact.Prefix;
            // The rebuilt name is the only name and is marked primary, so any extra external names
            // are dropped.
            mainName.Metadata = new() { Primary = true };
            person.Names = new List<Name> { mainName };

            // Set Comment (biographies)
            if (!string.IsNullOrWhiteSpace(jalneLixEntity.ContactLong.Contact.Comment))
            {
                // Only the first biography is written. An empty comment removes all biographies.
                if (person.Biographies == null || !person.Biographies.Any())
                    person.Biographies = new List<Biography> { new() };

                person.Biographies[0].Value = jalneLixEntity.ContactLong.Contact.Comment;
            }
            else
                person.Biographies = null;

            // Set Birthdate
            if (jalneLixEntity.ContactLong.Contact.Birthday > SqlDateTime.MinValue.Value)
            {
                // A birthday at or below the SQL minimum date is treated as unset, and the
                // external birthdays are cleared.
                if (person.Birthdays == null || !person.Birthdays.Any())
                    person.Birthdays = new List<Birthday> { new() };

                person.Birthdays[0].Date = new global::Google.Apis.PeopleService.v1.Data.Date
                {
                    Day = jalneLixEntity.ContactLong.Contact.Birthday.Day,
                    Month = jalneLixEntity.ContactLong.Contact.Birthday.Month,
                    Year = jalneLixEntity.ContactLong.Contact.Birthday.Year
                };
            }
            else
                person.Birthdays = null;

            // Set Url (Homepage)
            SetHomepage(jalneLixEntity, person);

            // Set and merge Organizations and JobTitle
            MergeNameAndJobTitle(jalneLixEntity, person);

            // Set and merge Email
            MergeEmail(jalneLixEntity, person);

            // Set and merge Phones
            MergePhone(jalneLixEntity, person);

            // Set and merge Addresses
            MergeAddress(jalneLixEntity, person);

            // Set Photo
            externalEntity.PhotoBytes = jalneLixEntity.PhotoBytes;

            return externalEntity;
        }

        /// <summary>
        /// An empty type maps to "Work". Unknown types pass through unchanged.
        /// </summary>
        private static string? ConvertToJalneLixLabel(string? type)
        {
            if (string.IsNullOrWhiteSpace(type))
                return "Work";

            return type switch
            {
                "work" => "Work",
                "home" => "Home",
                "other" => "Other",
                _ => type
            };
        }

        /// <summary>
        /// This follows the same rule as ConvertToJalneLixLabel, with the extra phone types
        /// included.
        /// </summary>
        private static string? ConvertToJalneLixPhoneLabel(string? ePhoneNumberType)
        {
            if (string.IsNullOrWhiteSpace(ePhoneNumberType))
                return "Work";

            return ePhoneNumberType switch
            {
                "work" => "Work",
                "home" => "Home",
                "main" => "Main",
                "other" => "Other",
                "phone" => "Phone",
                "mobile" => "Mobile",
                "webmail" => "Webmail",
                "hometel" => "Hometel",
                "personalhome" => "Personal home",
                _ => ePhoneNumberType
            };
        }

        /// <summary>
        /// The matching is case-insensitive. Unknown labels pass through in their original casing,
        /// and an empty label gives null so that no type is sent.
        /// </summary>
        private static string? ConvertToGoogleType(string? label)
        {
            if (string.IsNullOrEmpty(label))
                return null;

            return label!.ToLowerInvariant() switch
            {
                "work-label" or "work" => "work",
                "home-label" or "home" => "home",
                "other-label" or "other" => "other",
                _ => label
            };
        }

        private static string? ConvertToGooglePhoneType(string? label)
        {
            if (string.IsNullOrEmpty(label))
                return null;

            return label!.ToLowerInvariant() switch
            {
                "work-label" or "work" => "work",
                "home-label" or "home" => "home",
                "other" or "other-label" => "other",
                "main-label" or "main" => "main",
                "phone" or "phone-label" => "phone",
                "mobile" or "mobile-label" => "mobile",
                "hometel-label-1" or "hometel-label-2" => "hometel",
                "webmail-label-1" or "webmail-label-2" => "webmail",
                "personalhome-label-1" or "personalhome-label-2" => "personalhome",
                _ => label
            };
        }

        /// <summary>
        /// Converts a country name to its ISO2 code, or to null if the name is not known.
        /// </summary>
        private static string? Convert(string? country)
        {
            return World.GetWorldData().GetCountryByName(country)?.ISO2;
        }

        private static string? Convert(string? country, string? region)
        {
            return World.GetWorldData().GetRegionByCountryCodeAndName(country, region)?.Code;
        }

        private static string? ConvertBack(string? country)
        {
            return World.GetWorldData().GetCountryByCode(country)?.Name;
        }

        private static string? ConvertBack(string? country, string? region)
        {
            return World.GetWorldData().GetRegionByCountryCodeAndCode(country, region)?.Name;
        }

        private PhoneNumber ParseExternalPhone(string defaultCountryCode, string phoneNumber)
        {
            var (countryCode, areaCode, localNumber, extension) = PhoneNumberUtil.Parse(phoneNumber, defaultCountryCode);

            return new PhoneNumber
            {
                CountryCode = countryCode,
                AreaCode = areaCode,
                LocalNumber = localNumber,
                Extension = extension
            };
        }

        /// <summary>
        /// The stored address keeps names while the external one holds codes. Each of country and
        /// region is compared directly first, then through name-to-code conversion.
        /// </summary>
        private static bool IsMatchWith(PostAddress x, global::Google.Apis.PeopleService.v1.Data.Address gPostalAddress)
        {
            string? temp = null;

            if (!StringUtils.EqualsInvariant(x.Country, gPostalAddress.Country))
            {
                temp = Convert(x.Country);
                if (!StringUtils.EqualsInvariant(temp, gPostalAddress.Country))
                    return false;
            }

            if (!StringUtils.EqualsInvariant(x.Region, gPostalAddress.Region))
            {
                // The country is converted to a code only once, and that code is reused for the
                // region lookup.
                temp ??= Convert(x.Country);
                if (!StringUtils.EqualsInvariant(Convert(temp, x.Region), gPostalAddress.Region))
                    return false;
            }

            if (!StringUtils.EqualsInvariant(x.City, gPostalAddress.City)) return false;
            if (!StringUtils.EqualsInvariant(x.Street1, gPostalAddress.StreetAddress)) return false;
            if (!StringUtils.EqualsInvariant(x.Street2, gPostalAddress.ExtendedAddress)) return false;
            if (!StringUtils.EqualsInvariant(x.Street3, gPostalAddress.PoBox)) return false;
            // Both postal codes are compared with their hyphens stripped, so a hyphenated code
            // matches its stored stripped form.
            if (!StringUtils.EqualsInvariant(x.Zip?.Replace("-", ""), gPostalAddress.PostalCode?.Replace("-", ""))) return false;

            return true;
        }

        #region Merge

        /// <summary>
        /// Positional merge: item i of the source overwrites item i of the destination, extra
        /// source items are appended, and surplus destination items are removed. For example, a
        /// destination of 3 and a source of 2 means two are overwritten and one is removed.
        /// </summary>
        private void MergeEmailAddress(IList<EmailAddress> addDest, IList<EmailAddress> addSource)
        {
            for (var i = 0; i < addSource.Count; i++)
            {
                if (addDest.Count > i)
                {
                    addDest[i].Email = addSource[i].Email;
                    addDest[i].Label = addSource[i].Label;
                    addDest[i].IsDefault = addSource[i].IsDefault;
                }
                else addDest.Add(addSource[i]);
            }


            // Removal runs from the end so that indexes stay valid.
            for (var i = addDest.Count - 1;
                 i >= addSource.Count;
                 i--)
            {
                addDest.RemoveAt(i);
            }
        }

        private void MergePhoneNumber(IList<PhoneNumber> pDest, IList<PhoneNumber> pSource)
        {
            for (var i = 0; i < pSource.Count; i++)
            {
                if (pDest.Count > i)
                {
                    pDest[i].CountryCode = pSource[i].CountryCode;
                    pDest[i].AreaCode = pSource[i].AreaCode;
                    pDest[i].LocalNumber = pSource[i].LocalNumber;
                    pDest[i].Extension = pSource[i].Extension;
                    pDest[i].IsSupportSMS = pSource[i].IsSupportSMS;
                    pDest[i].Label = pSource[i].Label;
                    pDest[i].IsDefault = pSource[i].IsDefault;
                }
                else pDest.Add(pSource[i]);
            }


            for (var i = pDest.Count - 1;
                 i >= pSource.Count;
                 i--)
            {
                pDest.RemoveAt(i);
            }
        }

        private void MergePostAddress(IList<PostAddress> iDest, IList<PostAddress> iSource)
        {
            for (var i = 0; i < iSource.Count; i++)
            {
                if (iDest.Count > i)
                {
                    iDest[i].Country = iSource[i].Country;
                    iDest[i].Region = iSource[i].Region;
                    iDest[i].City = iSource[i].City;
                    iDest[i].Street1 = iSource[i].Street1;
                    iDest[i].Street2 = iSource[i].Street2;
                    iDest[i].Street3 = iSource[i].Street3;
                    iDest[i].Street4 = iSource[i].Street4;
                    iDest[i].Zip = iSource[i].Zip;
                    iDest[i].Label = iSource[i].Label;
                    iDest[i].IsDefault = iSource[i].IsDefault;
                }
                else iDest.Add(iSource[i]);
            }


            for (var i = iDest.Count - 1;
                 i >= iSource.Count;
                 i--)
            {
                iDest.RemoveAt(i);
            }
        }

        #endregion

        #region Set Person Field

        /// <summary>
        /// The homepage is matched only by the "homePage" type. Other URLs are left alone.
        /// </summary>
        private void SetHomepage(JalneLixContact jalneLixEntity, Person person)
        {
            person.Urls ??= new List<Url>();

            var existUrl = person.Urls.FirstOrDefault(x => x.Type == "homePage");

            var src = jalneLixEntity.ContactLong.Contact.Homepage;
            if (existUrl != null)
            {
                if (string.IsNullOrWhiteSpace(src) || _commonRenamedHomepages.Contains(src.Trim()))
                    person.Urls.Remove(existUrl);
                else
                    existUrl.Value = src;
            }
            else if (!string.IsNullOrWhiteSpace(src) && !_commonRenamedHomepages.Contains(src.Trim()))
            {
                person.Urls.Add(new Url
                {
                    Value = src,
                    Type = "homePage"
                });
            }
        }

        /// <summary>
        /// The organizations are synced by name, case-insensitively. Names missing from the contact
        /// are removed and new names are added. The first remaining organization carries the job
        /// title and the primary flag.
        /// </summary>
        private static void MergeNameAndJobTitle(JalneLixContact jalneLixEntity, Person person)
        {
            person.Organizations ??= new List<Organization>();

            var jalneLixCompanyNames = new HashSet<string>(jalneLixEntity.CompanyNames, StringComparer.OrdinalIgnoreCase);
            var externalCompanyNames =
                new HashSet<string>(person.Organizations.Select(x => x.Name!), StringComparer.OrdinalIgnoreCase);
            // A null organization name is never in the set, so any organization holding only a job
            // title is removed here.
            var removingOrganizations = person.Organizations.Where(src => !jalneLixCompanyNames.Contains(src.Name))
                .ToList();
            var addingOrganizations = jalneLixCompanyNames.Where(src => !externalCompanyNames.Contains(src)).ToList();

            foreach (var removingOrganization in removingOrganizations)
            {
                person.Organizations.Remove(removingOrganization);
            }

            foreach (var name in addingOrganizations)
            {
                if (!string.IsNullOrWhiteSpace(name))
                {
                    var newValue = new Organization { Name = name, Metadata = new FieldMetadata() };

                    person.Organizations.Add(newValue);
                }
            }

            if (person.Organizations.Count > 0)
            {
                // New organizations are given metadata when created, so this flag can be set on
                // them directly.
                person.Organizations[0].Metadata.Primary = true;
                person.Organizations[0].Title = jalneLixEntity.ContactLong.Contact.JobTitle;
            }
            else if (!string.IsNullOrWhiteSpace(jalneLixEntity.ContactLong.Contact.JobTitle))
            {
                // Add job title as a blank organisation instance
                person.Organizations.Add(new Organization
                {
                    Title = jalneLixEntity.ContactLong.Contact.JobTitle,
                    Metadata = new FieldMetadata { Primary = true }
                });
            }

            // Additional name can not be primary
            for (var i = 1; i < person.Organizations.Count; i++)
            {
                // The metadata is replaced rather than edited, so any other metadata on these
                // entries is discarded.
                person.Organizations[i].Metadata = new FieldMetadata { Primary = false };
            }
        }

        /// <summary>
        ///     Replaces the email addresses of an external person with the email addresses of an jalnelix contact.
        /// </summary>
        /// <param name="jalneLixEntity">
        ///     Source entity containing an internal list of email addresses.
        /// </param>
        /// <param name="person">
        ///     Target entity whose list of email addresses is replaced by the merged list.
        /// </param>
        private static void MergeEmail(JalneLixContact jalneLixEntity, Person person)
        {
            // Ensure the list exists
            person.EmailAddresses ??= new List<global::Google.Apis.PeopleService.v1.Data.EmailAddress>();

            // Store intermediate list of jalnelix emails to merge addresses from an external op source
            var jalneLixEmails = jalneLixEntity.ContactLong.EmailAddresses;

            // Staging list of external emails to merge from
            var externalEmails = new List<global::Google.Apis.PeopleService.v1.Data.EmailAddress>();

            // Flag to determine whether an external service's email address was marked as primary
            var isPrimaryUsed = false;

            // The exclude set is used to flag emails that have already been added.
            // This is required in the case of source emails that contain duplicate entries,
            // with know examples arising from merging email addresses from multiple sources.
            ISet<string> excludeSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Iterate through every jalnelix email item
            foreach (var email in jalneLixEmails)
            {
                // Check that an appropriate email value exists before merging
                if (string.IsNullOrWhiteSpace(email.Email))
                {
                    continue;
                }

                // The address is trimmed before the duplicate check, so " A@x " and "a@x" count as
                // the same address.
                var e = email.Email.Trim();
                if (excludeSet.Contains(e))
                {
                    continue;
                }

                excludeSet.Add(e);

                // Determine the external email's primary flag based on entries in the list and input
                var isPrimary = !isPrimaryUsed && email.IsDefault;
                var type = ConvertToGoogleType(email.Label);

                var newEmail = new global::Google.Apis.PeopleService.v1.Data.EmailAddress
                {
                    Value = e,
                    Metadata = new FieldMetadata { Primary = !isPrimaryUsed && email.IsDefault },
                    Type = type
                };

                // Check that there is at least one entry, that the current email is a primary entry,
                // and that there hasn't been one set yet.
                // If requirements are met, prepend the current item to ensure that it gets set as primary.
                // Otherwise, simply append it to the end.
                if (externalEmails.Count > 0 & isPrimary)
                {
                    externalEmails.Insert(0, newEmail);
                }
                else externalEmails.Add(newEmail);

                // Flag to record that a primary email has been set
                if (isPrimary)
                {
                    isPrimaryUsed = true;
                }
            }

            // Workaround to ensure that one email is set if there exists at least one
            if (externalEmails.Count > 0 && !isPrimaryUsed)
            {
                externalEmails[0].Metadata.Primary = true;
            }

            person.EmailAddresses = externalEmails;
        }

        private void MergePhone(JalneLixContact jalneLixEntity, Person person)
        {
            // Ensure the list exists
            person.PhoneNumbers ??= new List<global::Google.Apis.PeopleService.v1.Data.PhoneNumber>();

            // Store intermediate list of jalnelix phones to merge
            var jalneLixPhone = jalneLixEntity.ContactLong.PhoneNumbers;

            // Staging list of external phones to merge from
            var externalPhones = new List<global::Google.Apis.PeopleService.v1.Data.PhoneNumber>();

            // Flag to determine whether an external service's phone number was marked as primary
            var isPrimaryUsed = false;

            // Iterate through every jalnelix phone item
            foreach (var phone in jalneLixPhone)
            {
                // Check that an appropriate phone value exists before merging
                if (string.IsNullOrWhiteSpace(phone.FormattedFullNumber))
                {
                    continue;
                }

                // Determine the external phone's primary flag based on entries in the list and input
                var isPrimary = !isPrimaryUsed && phone.IsDefault;
                var type = ConvertToGooglePhoneType(phone.Label);

                var newPhone = new global::Google.Apis.PeopleService.v1.Data.PhoneNumber
                {
                    // The value is rebuilt from its stored parts rather than taken from the
                    // formatted number.
                    Value = FormatGooglePhoneNumber(phone),
                    Metadata = new FieldMetadata { Primary = !isPrimaryUsed && phone.IsDefault },
                    Type = type
                };

                // Check that there is at least one entry, that the current phone is a primary entry,
                // and that there hasn't been one set yet.
                // If requirements are met, prepend the current item to ensure that it gets set as primary.
                // Otherwise, simply append it to the end.
                if (externalPhones.Count > 0 & isPrimary)
                {
                    externalPhones.Insert(0, newPhone);
                }
                else externalPhones.Add(newPhone);

                // Flag to record that a primary phone has been set
                if (isPrimary)
                {
                    isPrimaryUsed = true;
                }
            }

            // Workaround to ensure that one phone is set if there exists at least one
            if (externalPhones.Count > 0 && !isPrimaryUsed)
            {
                externalPhones[0].Metadata.Primary = true;
            }

            person.PhoneNumbers = externalPhones;
        }

        private string FormatGooglePhoneNumber(PhoneNumber phone)
        {
            return PhoneNumberUtil.Format(phone.CountryCode, phone.AreaCode, phone.LocalNumber, phone.Extension);
        }

        private void MergeAddress(JalneLixContact jalneLixEntity, Person person)
        {
            // Ensure the list exists
            person.Addresses ??= new List<global::Google.Apis.PeopleService.v1.Data.Address>();

            var jalneLixAddresses = jalneLixEntity.ContactLong.PostAddresses;

            var externalAddresses = new List<global::Google.Apis.PeopleService.v1.Data.Address>();

            // Flag to determine whether an external service's address was marked as primary
            var isPrimaryUsed = false;

            // Iterate through every jalnelix address item
            foreach (var postAddress in jalneLixAddresses)
            {
                // Check that an appropriate address value exists before merging
                if (string.IsNullOrWhiteSpace(postAddress.ToString()))
                {
                    continue;
                }

                // Determine the external address's primary flag based on entries in the list and input
                var isPrimary = !isPrimaryUsed && postAddress.IsDefault;
                var type = ConvertToGoogleType(postAddress.Label);
                var zip = !string.IsNullOrEmpty(postAddress.Zip)
                    ? postAddress.Zip.Replace("-", "")
                    : null;
                // Names are converted to codes. The region lookup uses the converted country code,
                // so an unknown country also loses its region.
                var country = Convert(postAddress.Country);
                var region = Convert(country, postAddress.Region);

                var address = new global::Google.Apis.PeopleService.v1.Data.Address
                {
                    // The same ISO2 code is written to both Country and CountryCode.
                    Country = country,
                    CountryCode = country,
                    Region = region,
                    City = postAddress.City,
                    StreetAddress = postAddress.Street1,
                    PostalCode = ConvertToGooglePostalCode(zip),
                    ExtendedAddress = postAddress.Street2,
                    PoBox = postAddress.Street3,
                    Metadata = new FieldMetadata { Primary = !isPrimaryUsed && postAddress.IsDefault },
                    Type = type
                };

                if (externalAddresses.Count > 0 & isPrimary)
                {
                    externalAddresses.Insert(0, address);
                }
                else externalAddresses.Add(address);

                // Flag to record that a primary address has been set
                if (isPrimary)
                {
                    isPrimaryUsed = true;
                }
            }

            // Workaround to ensure that one address is set if there exists at least one
            if (externalAddresses.Count > 0 && !isPrimaryUsed)
            {
                externalAddresses[0].Metadata.Primary = true;
            }

            person.Addresses = externalAddresses;
        }

        /// <summary>
        /// Only a code that is 6 characters long after stripping is rewritten as 3-hyphen-3, so
        /// "123456" becomes "123-456". Any other length is returned trimmed with its hyphens left
        /// in place.
        /// </summary>
        private string? ConvertToGooglePostalCode(string? jalneLixZip)
        {
            if (string.IsNullOrWhiteSpace(jalneLixZip))
            {
                return null;
            }

            var strippedZip = jalneLixZip!.Trim().Replace("-", "");

            // Postal code hyphenated in middle for valid 6 long codes
            return strippedZip.Length == 6 ? strippedZip.Substring(0, 3) + "-" + strippedZip.Substring(3) : jalneLixZip.Trim();
        }

        #endregion
    }
}
