/*
 * Translates contact data in both directions between the GoogleContact/ContactLong model and the
 * Google Contacts library's Contact type. GoogleContactToContact and ContactToGoogleContact each
 * build a fresh object. UpdateGoogleContact and UpdateJalneLixContact merge one side into an
 * existing object: list entries matched by address, number or postal fields are updated in place,
 * unmatched destination entries are dropped and unmatched source entries are appended. All of them
 * share one label convention, which turns English or paired Chinese label text into a
 * ContactsRelationships rel and turns rels back into Chinese label text. The converters also share
 * one default rule: the first usable entry flagged default becomes primary, or the first usable
 * entry when none is flagged. GetPhoneNumber splits raw phone strings for ContactToGoogleContact,
 * and the class keeps no state, so every method works only on its arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Extensions;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Property;
using organization = Google.GData.Extensions.Organization;
using Contact = Google.Contacts.Contact;
using PhoneNumber = Google.GData.Extensions.PhoneNumber;
using ContactLong = PELDEBEX.ServerCluster.Client.ContactLong;
using ChangeType = PELDEBEX.ServerCluster.Common.ChangeType;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class GoogleContactSyncUtils
    {
        /// <summary>
        /// Builds a new library Contact from the ContactLong inside googleContact. Names, comment
        /// and homepage copy straight over, and companies become organizations. E-mails, phones and
        /// postal addresses are copied with blank entries skipped, each label turned into a rel
        /// where it is recognized. Each list gets exactly one primary entry whenever it has any
        /// non-blank entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Contact GoogleContactToContact(GoogleContact googleContact)
        {
            // googleContact.ContactLong and its Contact must also be non-null, because they are
            // read directly below.
            if (googleContact == null) throw new ArgumentNullException("googleContact");
            var contact = new Contact();
            contact.Name.GivenName = googleContact.ContactLong.Contact.FirstName;
            contact.Name.FamilyName = googleContact.ContactLong.Contact.LastName;
            contact.Name.AdditionalName = googleContact.ContactLong.Contact.MiddleName;
            contact.Name.NamePrefix = googleContact.ContactLong.Contact.Prefix;
            contact.Content = googleContact.ContactLong.Contact.Comment;
            // A blank homepage adds no Website, so this method writes at most one IsWebSite entry.
            if (!string.IsNullOrWhiteSpace(googleContact.ContactLong.Contact.Homepage))
                contact.ContactEntry.Websites.Add(
                    new Website
                    {
                        Href = googleContact.ContactLong.Contact.Homepage,
                        Rel = ContactsRelationships.IsWebSite
                    });

            // With no companies, a non-blank job title is kept on a nameless work organization.
            // With no companies and a blank title, no organization is added at all.
            if (googleContact.Companies.Count == 0 && !string.IsNullOrWhiteSpace(googleContact.ContactLong.Contact.JobTitle))
                contact.Organizations.Add(new organization {Title = googleContact.ContactLong.Contact.JobTitle, Rel = ContactsRelationships.IsWork});

            // Only the first company carries the job title and the work rel; later companies
            // become other-rel organizations. Example: Companies [A, B] with title T give A/T/work
            // and B/other.
            bool isFirst = true;
            foreach (var company in googleContact.Companies)
            {
                if (isFirst)
                {
                    contact.Organizations.Add(new organization {Name = company, Title = googleContact.ContactLong.Contact.JobTitle, Rel = ContactsRelationships.IsWork});
                    isFirst = false;
                }
                else
                    contact.Organizations.Add(new organization {Name = company, Rel = ContactsRelationships.IsOther});
            }

            // flag records that a primary e-mail has been written. hasDefault counts only defaults
            // with a non-blank address, so a default flag on a blank entry, which is skipped
            // below, cannot leave the list without a primary.
            bool flag = false;
            bool hasDefault = googleContact.ContactLong.EmailAddresses.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.Address));
            foreach (EmailAddress emailAddress in googleContact.ContactLong.EmailAddresses)
            {
                if (string.IsNullOrWhiteSpace(emailAddress.Address)) continue;
                string rel = null;
                // Labels are compared after ToLowerInvariant, so the English words match in any
                // case, and each rel also accepts its paired Chinese label. An unrecognized label
                // leaves rel null, and a blank label falls back to the other rel.
                if (!string.IsNullOrWhiteSpace(emailAddress.Label))
                    switch (emailAddress.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            rel = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            rel = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            rel = ContactsRelationships.IsOther;
                            break;
                    }
                else
                    rel = ContactsRelationships.IsOther;

                // With no usable default, the first written e-mail is primary. With one, entries
                // before the first default are not primary, the first default is, and nothing
                // after it is, because flag is then set. Example: IsDefault [false, true, true]
                // gives Primary [false, true, false]; [false, false] gives [true, false].
                var email = new EMail {Address = emailAddress.Address, Primary = !(hasDefault || flag) || (!flag && emailAddress.IsDefault), Rel = rel};
                // A null rel means the label was not recognized, so the raw label text is kept as
                // a custom label instead.
                if (string.IsNullOrEmpty(rel))
                    email.Label = emailAddress.Label;
                contact.Emails.Add(email);

                // flag flips once, on the first primary written, and stays set for the rest of the
                // loop.
                if (email.Primary && !flag) flag = true;
            }

            // Phones use the same flag and default rule as e-mails. FormatedFullNumber serves as
            // both the blank test and the stored Value.
            flag = false;
            hasDefault = googleContact.ContactLong.PhoneNumbers.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.FormatedFullNumber));
            foreach (var phoneNumber in googleContact.ContactLong.PhoneNumbers)
            {
                if (string.IsNullOrWhiteSpace(phoneNumber.FormatedFullNumber)) continue;
                string rel = null;
                // Phone labels add mobile, pager and main rels to the work/home/other set.
                // homepager has only the English spelling, and any other label leaves rel null.
                if (!string.IsNullOrWhiteSpace(phoneNumber.Label))
                    switch (phoneNumber.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            rel = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            rel = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            rel = ContactsRelationships.IsOther;
                            break;
                        case "workmobile":
                        case "无线装置":
                            rel = ContactsRelationships.IsWorkMobile;
                            break;
                        case "homemobile":
                        case "移动电话":
                            rel = ContactsRelationships.IsMobile;
                            break;
                        case "workpager":
                        case "呼叫器":
                            rel = ContactsRelationships.IsWorkPager;
                            break;
                        case "homepager":
                            rel = ContactsRelationships.IsPager;
                            break;
                        case "mainphone":
                        case "公司电话":
                            rel = ContactsRelationships.IsMain;
                            break;
                    }
                else
                    rel = ContactsRelationships.IsOther;

                var googlePhoneNumber = new PhoneNumber {Value = phoneNumber.FormatedFullNumber, Primary = !(hasDefault || flag) || (!flag && phoneNumber.IsDefault), Rel = rel};
                if (string.IsNullOrEmpty(rel))
                    googlePhoneNumber.Label = phoneNumber.Label;
                contact.Phonenumbers.Add(googlePhoneNumber);

                if (googlePhoneNumber.Primary && !flag) flag = true;
            }

            // ToString() is the emptiness test for both hasDefault and the skip below. An address
            // whose text form is blank is therefore neither written nor able to take the primary
            // mark.
            flag = false;
            hasDefault = googleContact.ContactLong.PostAddresses.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.ToString()));
            foreach (PostAddress postAddress in googleContact.ContactLong.PostAddresses)
            {
                if (string.IsNullOrWhiteSpace(postAddress.ToString())) continue;
                string rel = null;
                if (!string.IsNullOrWhiteSpace(postAddress.Label))
                    switch (postAddress.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            rel = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            rel = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            rel = ContactsRelationships.IsOther;
                            break;
                    }
                else
                    rel = ContactsRelationships.IsOther;

                // Every '#' is removed from the postal code, so "#100-01" becomes "100-01". A null
                // or empty code becomes null.
                var postcode = !string.IsNullOrEmpty(postAddress.PostalCode) ? postAddress.PostalCode.Replace("#", "") : null;
                // Province maps to Region and Additional to Pobox; the other two methods that
                // handle postal addresses use the same pairing.
                var structuredPostalAddress = new StructuredPostalAddress
                {
                    Country = postAddress.Country,
                    Region = postAddress.Province,
                    City = postAddress.City,
                    Street = postAddress.Street,
                    Postcode = postcode,
                    Pobox = postAddress.Additional,
                    Primary = !(hasDefault || flag) || (!flag && postAddress.IsDefault),
                    Rel = rel
                };
                if (string.IsNullOrEmpty(rel))
                    structuredPostalAddress.Label = postAddress.Label;
                contact.PostalAddresses.Add(structuredPostalAddress);

                if (structuredPostalAddress.Primary && !flag) flag = true;
            }

            return contact;
        }

        /// <summary>
        /// Builds a GoogleContact from a library Contact, optionally attaching photo bytes. A
        /// deleted contact carries only its id, modification time and deleted flag. Otherwise
        /// names, comment, homepage, job title, companies and the three lists are copied, repeated
        /// e-mails and phones are folded together, and rels without a label become Chinese label
        /// text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GoogleContact ContactToGoogleContact(Contact contact, byte[] photoStream = null)
        {
            if (contact == null) throw new ArgumentNullException("contact");
            // DateTime.MinValue is kept as is; any other time is converted to UTC. The next
            // statement then subtracts the whole-millisecond part, so 10:15:30.250 becomes
            // 10:15:30.000.
            DateTime updateTime = contact.Updated == DateTime.MinValue ? DateTime.MinValue : contact.Updated.ToUniversalTime();
            var googleContact = new GoogleContact
            {
                GoogleId = contact.Self,
                Modified = updateTime - TimeSpan.FromMilliseconds(updateTime.Millisecond),
                IsDeleted = contact.Deleted
            };

            // Deleted contacts skip all field copying and return with only GoogleId, Modified and
            // IsDeleted set.
            if (googleContact.IsDeleted) return googleContact;

            // Given, family and middle names are trimmed, and null stays null. The prefix and
            // comment are copied untrimmed.
            googleContact.ContactLong.Contact.LastName = contact.Name.FamilyName != null ? contact.Name.FamilyName.Trim() : null;
            googleContact.ContactLong.Contact.FirstName = contact.Name.GivenName != null ? contact.Name.GivenName.Trim() : null;
            googleContact.ContactLong.Contact.MiddleName = contact.Name.AdditionalName != null ? contact.Name.AdditionalName.Trim() : null;
            googleContact.ContactLong.Contact.Prefix = contact.Name.NamePrefix;
            googleContact.ContactLong.Contact.Comment = contact.Content;
            // SingleOrDefault throws if the contact holds more than one IsWebSite website. With
            // none, Homepage is not set.
            Website website = contact.ContactEntry.Websites.SingleOrDefault(x => x.Rel == ContactsRelationships.IsWebSite);
            if (website != null)
            {
                googleContact.ContactLong.Contact.Homepage = website.Href;
            }

            // The job title search prefers a work organization with a non-blank title, then the
            // first organization with any non-blank title. If neither exists, JobTitle is not set.
            // Example: [other/T1, work/T2] yields T2.
            organization firstOrganization = contact.Organizations.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Title) && x.Rel == ContactsRelationships.IsWork);
            if (firstOrganization == null)
                firstOrganization = contact.Organizations.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Title));
            if (firstOrganization != null)
                googleContact.ContactLong.Contact.JobTitle = firstOrganization.Title;

            // Every organization contributes its Name in list order, with no blank or duplicate
            // check. The first name is the one GoogleContactToContact later pairs with the job
            // title.
            foreach (organization companyUnit in contact.Organizations)
            {
                googleContact.Companies.Add(companyUnit.Name);
            }

            // addedValues holds the addresses already written, so a repeat matched by
            // EqualsIgnoreCase is skipped. hasDefault here checks Primary on every e-mail, blank
            // ones included.
            IList<string> addedValues = new List<string>();
            bool hasDefault = contact.Emails.Any(x => x.Primary);
            foreach (EMail gEmailField in contact.Emails)
            {
                // A repeated address is not added again. If the repeat is primary, the earlier
                // written entry with that address is marked default instead, so the primary mark
                // survives the fold.
                if (addedValues.Any(x => x.EqualsIgnoreCase(gEmailField.Address)))
                {
                    if (gEmailField.Primary)
                    {
                        var emailAddress2 = googleContact.ContactLong.EmailAddresses.SingleOrDefault(e => e.Address.EqualsIgnoreCase(gEmailField.Address));
                        if (emailAddress2 != null) emailAddress2.IsDefault = true;
                    }
                    continue;
                }
                // When the source has a primary, IsDefault copies Primary. Otherwise an e-mail
                // becomes default only if EmailAddresses is still empty when it is written; on a
                // fresh list, [a, b] gives IsDefault [true, false].
                bool isDefault = hasDefault ? gEmailField.Primary : googleContact.ContactLong.EmailAddresses.Count == 0;
                string label = gEmailField.Label;
                // A non-blank label is kept as is, and only a blank label is rebuilt from the rel.
                // The work, home and other texts are the ones GoogleContactToContact recognizes,
                // so they map back to the same rels.
                if (string.IsNullOrWhiteSpace(label))
                    switch (gEmailField.Rel)
                    {
                        case ContactsRelationships.IsWork:
                            label = "工作";
                            break;
                        case ContactsRelationships.IsHome:
                            label = "家庭";
                            break;
                        default:
                            label = "其他";
                            break;
                    }

                googleContact.ContactLong.EmailAddresses.Add(new EmailAddress
                {
                    Label = label,
                    Address = gEmailField.Address,
                    IsDefault = isDefault
                });
                addedValues.Add(gEmailField.Address);
            }

            // The phone pass resets addedValues and repeats the e-mail rules, deduplicating on the
            // raw Value string.
            addedValues = new List<string>();
            hasDefault = contact.Phonenumbers.Any(x => x.Primary);
            foreach (PhoneNumber gPhoneNumber in contact.Phonenumbers)
            {
                if (addedValues.Any(x => x.EqualsIgnoreCase(gPhoneNumber.Value)))
                {
                    if (gPhoneNumber.Primary)
                    {
                        // Stored numbers are in parsed form, so the repeat's Value is parsed again
                        // with GetPhoneNumber to find its earlier entry by FormatedFullNumber.
                        var phoneNumber2 = googleContact.ContactLong.PhoneNumbers.SingleOrDefault(e => e.FormatedFullNumber.EqualsIgnoreCase(GetPhoneNumber(gPhoneNumber.Value).FormatedFullNumber));
                        if (phoneNumber2 != null) phoneNumber2.IsDefault = true;
                    }
                    continue;
                }

                bool isDefault = hasDefault ? gPhoneNumber.Primary : googleContact.ContactLong.PhoneNumbers.Count == 0;
                string label = gPhoneNumber.Label;
                // IsPager has no case here and falls to the default label. A number labelled
                // homepager in GoogleContactToContact therefore comes back with the other label
                // text.
                if (string.IsNullOrWhiteSpace(label))
                    switch (gPhoneNumber.Rel)
                    {
                        case ContactsRelationships.IsWork:
                            label = "工作";
                            break;
                        case ContactsRelationships.IsHome:
                            label = "家庭";
                            break;
                        case ContactsRelationships.IsMobile:
                            label = "移动电话";
                            break;
                        case ContactsRelationships.IsWorkMobile:
                            label = "无线装置";
                            break;
                        case ContactsRelationships.IsWorkPager:
                            label = "呼叫器";
                            break;
                        case ContactsRelationships.IsMain:
                            label = "公司电话";
                            break;
                        default:
                            label = "其他";
                            break;
                    }

                // GetPhoneNumber splits the raw value into parts when parsing succeeds; otherwise
                // it keeps the whole string as Number. Default and label are set on the result
                // afterwards.
                PELDEBEX.ServerCluster.Property.PhoneNumber phoneNumber = GetPhoneNumber(gPhoneNumber.Value);
                phoneNumber.IsDefault = isDefault;
                phoneNumber.Label = label;

                googleContact.ContactLong.PhoneNumbers.Add(phoneNumber);

                addedValues.Add(gPhoneNumber.Value);
            }

            // Postal addresses get no duplicate check and no blank skip in this direction. Each is
            // written with the same default rule and label fallback as e-mails.
            hasDefault = contact.PostalAddresses.Any(x => x.Primary);
            foreach (StructuredPostalAddress structuredPostalAddress in contact.PostalAddresses)
            {
                bool isDefault = hasDefault ? structuredPostalAddress.Primary : googleContact.ContactLong.PostAddresses.Count == 0;
                string label = structuredPostalAddress.Label;
                if (string.IsNullOrWhiteSpace(label))
                    switch (structuredPostalAddress.Rel)
                    {
                        case ContactsRelationships.IsWork:
                            label = "工作";
                            break;
                        case ContactsRelationships.IsHome:
                            label = "家庭";
                            break;
                        default:
                            label = "其他";
                            break;
                    }

                // Every '#' is removed from the postcode here too, so both converters write codes
                // in the same form.
                var postcode = !string.IsNullOrEmpty(structuredPostalAddress.Postcode) ? structuredPostalAddress.Postcode.Replace("#", "") : null;
                var postAddress = new PostAddress
                {
                    IsDefault = isDefault,
                    Label = label,
                    Country = structuredPostalAddress.Country,
                    Province = structuredPostalAddress.Region,
                    City = structuredPostalAddress.City,
                    Street = structuredPostalAddress.Street,
                    PostalCode = postcode,
                    Additional = structuredPostalAddress.Pobox
                };

                googleContact.ContactLong.PostAddresses.Add(postAddress);
            }

            // Photo bytes are attached only when non-empty, as one PhotoLong marked Add; null or
            // zero-length input adds nothing.
            if (photoStream != null && photoStream.Length > 0)
            {
                var photo = new PhotoLong
                {
                    PictureStream = photoStream,
                    PictureChangeType = ChangeType.Add
                };
                googleContact.ContactLong.Photos.Add(photo);
            }

            return googleContact;
        }

        /// <summary>
        /// Parses a phone string through Format.ParsePhoneNumber. When parsed stays false, the
        /// original string is returned whole in Number with no country, area or extension. Either
        /// way a new object is returned, never null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PELDEBEX.ServerCluster.Property.PhoneNumber GetPhoneNumber(string phoneNumberStr)
        {
            string countryCode = null, areaCode = null, number = null;
            bool parsed = false;
            string extension = null;
            PELDEBEX.Library.CommonLibrary.Format.ParsePhoneNumber(phoneNumberStr, ref countryCode, ref areaCode, ref number, ref extension, ref parsed, false);

            return parsed ? new PELDEBEX.ServerCluster.Property.PhoneNumber{CountryCode = countryCode, AreaCode = areaCode, Number = number, Extension = extension} : new PELDEBEX.ServerCluster.Property.PhoneNumber{Number = phoneNumberStr};
        }

        /// <summary>
        /// Merges a GoogleContact into an existing ContactLong and returns that same object. Scalar
        /// fields are overwritten. Each list keeps the destination entries that match the source,
        /// refreshed from it, then appends unmatched source entries and drops the rest. The photo
        /// is marked None, Update, Add or Delete by comparing bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ContactLong UpdateJalneLixContact(GoogleContact srcContact, ContactLong destContact)
        {
            if (srcContact == null) throw new ArgumentNullException("srcContact");
            if (destContact == null) throw new ArgumentNullException("destContact");
            // Every scalar is copied even when the source value is null, so a field cleared in the
            // source is cleared in the destination.
            destContact.Contact.FirstName = srcContact.ContactLong.Contact.FirstName;
            destContact.Contact.LastName = srcContact.ContactLong.Contact.LastName;
            destContact.Contact.MiddleName = srcContact.ContactLong.Contact.MiddleName;
            destContact.Contact.Prefix = srcContact.ContactLong.Contact.Prefix;
            destContact.Contact.Comment = srcContact.ContactLong.Contact.Comment;
            destContact.Contact.Homepage = srcContact.ContactLong.Contact.Homepage;
            destContact.Contact.JobTitle = srcContact.ContactLong.Contact.JobTitle;

            var mergedEmailAddresses = new List<EmailAddress>();
            // This query is deferred. It reads destContact.EmailAddresses when AddRange below
            // enumerates it, before that property is reassigned, so new entries are judged against
            // the original destination list. Reassigning before the AddRange calls would make the
            // query compare against the list being built.
            IEnumerable<EmailAddress> filterEmailAddress = from src in srcContact.ContactLong.EmailAddresses
                where destContact.EmailAddresses.All(dest => !dest.Address.EqualsIgnoreCase(src.Address))
                select src;
            // Kept entries are the destination objects whose address appears in the source, in
            // destination order. Single in the loop needs exactly one source entry per address, so
            // two source entries with the same address make it throw.
            IList<EmailAddress> keptEmailAddresses = destContact.EmailAddresses.Where(dest => srcContact.ContactLong.EmailAddresses.Any(src => src.Address.EqualsIgnoreCase(dest.Address))).ToList();
            foreach (var emailAddress in keptEmailAddresses)
            {
                // Label, address spelling and IsDefault all come from the matching source entry,
                // so the source decides which e-mail is default.
                EmailAddress emailAddress1 = srcContact.ContactLong.EmailAddresses.Single(e => e.Address.EqualsIgnoreCase(emailAddress.Address));
                emailAddress.Label = emailAddress1.Label;
                emailAddress.Address = emailAddress1.Address;
                emailAddress.IsDefault = emailAddress1.IsDefault;
            }

            // The result is the kept destination entries followed by the new source entries.
            // Example: destination [a, b] and source [B, c] give [b, c], with b refreshed from B
            // and a dropped.
            mergedEmailAddresses.AddRange(keptEmailAddresses);
            mergedEmailAddresses.AddRange(filterEmailAddress);
            destContact.EmailAddresses = mergedEmailAddresses;

            var mergedPhoneNumbers = new List<PELDEBEX.ServerCluster.Property.PhoneNumber>();
            // Phones follow the same pattern keyed on FormatedFullNumber, with the same deferred
            // read of destContact.PhoneNumbers inside AddRange before the reassignment.
            IEnumerable<PELDEBEX.ServerCluster.Property.PhoneNumber> filterPhoneNumber = from src in srcContact.ContactLong.PhoneNumbers
                where destContact.PhoneNumbers.All(dest => !dest.FormatedFullNumber.EqualsIgnoreCase(src.FormatedFullNumber))
                select src;
            var keptPhoneNumbers = destContact.PhoneNumbers.Where(dest => srcContact.ContactLong.PhoneNumbers.Any(src => src.FormatedFullNumber.EqualsIgnoreCase(dest.FormatedFullNumber))).ToList();
            foreach (var phoneNumber in keptPhoneNumbers)
            {
                // Label, default and the number parts are copied from the single source number
                // with the same FormatedFullNumber. Two such source numbers make Single throw.
                PELDEBEX.ServerCluster.Property.PhoneNumber phoneNumber1 = srcContact.ContactLong.PhoneNumbers.Single(e => e.FormatedFullNumber.EqualsIgnoreCase(phoneNumber.FormatedFullNumber));
                phoneNumber.Label = phoneNumber1.Label;
                phoneNumber.IsDefault = phoneNumber1.IsDefault;
                phoneNumber.CountryCode = phoneNumber1.CountryCode;
                phoneNumber.AreaCode = phoneNumber1.AreaCode;
                phoneNumber.Number = phoneNumber1.Number;
                phoneNumber.Extension = phoneNumber1.Extension;
            }

            mergedPhoneNumbers.AddRange(keptPhoneNumbers);
            mergedPhoneNumbers.AddRange(filterPhoneNumber);
            destContact.PhoneNumbers = mergedPhoneNumbers;

            var mergedPostAddresses = new List<PostAddress>();
            // Postal addresses are matched on their ToString() text compared with
            // EqualsIgnoreCase, again read lazily before the reassignment below.
            IEnumerable<PostAddress> filterPostAddress = from src in srcContact.ContactLong.PostAddresses
                where destContact.PostAddresses.All(dest => !dest.ToString().EqualsIgnoreCase(src.ToString()))
                select src;
            var keptPostAddresses = destContact.PostAddresses.Where(dest => srcContact.ContactLong.PostAddresses.Any(src => src.ToString().EqualsIgnoreCase(dest.ToString()))).ToList();
            foreach (var postAddress in keptPostAddresses)
            {
                // Label, default and every address field are refreshed from the source match.
                // Single throws if two source addresses share one text form.
                PostAddress postAddress1 = srcContact.ContactLong.PostAddresses.Single(e => e.ToString().EqualsIgnoreCase(postAddress.ToString()));
                postAddress.Label = postAddress1.Label;
                postAddress.IsDefault = postAddress1.IsDefault;
                postAddress.Country = postAddress1.Country;
                postAddress.Province = postAddress1.Province;
                postAddress.City = postAddress1.City;
                postAddress.Street = postAddress1.Street;
                postAddress.Additional = postAddress1.Additional;
                postAddress.PostalCode = postAddress1.PostalCode;
            }

            mergedPostAddresses.AddRange(keptPostAddresses);
            mergedPostAddresses.AddRange(filterPostAddress);
            destContact.PostAddresses = mergedPostAddresses;

            // Only the first source photo counts. A null list, an empty list, a null stream or a
            // zero-length stream all mean no photo.
            PhotoLong photo = srcContact.ContactLong.Photos == null || srcContact.ContactLong.Photos.Count <= 0 || srcContact.ContactLong.Photos[0].PictureStream == null || srcContact.ContactLong.Photos[0].PictureStream.Length == 0
                ? null
                : srcContact.ContactLong.Photos[0];
            if (photo != null)
            {
                if (destContact.Photos == null) destContact.Photos = new List<PhotoLong>();
                if (destContact.Photos.Count > 0)
                {
                    // StructuralEqualityComparer compares the two byte arrays element by element,
                    // so identical bytes held in different arrays give None rather than Update.
                    if (StructuralComparisons.StructuralEqualityComparer.Equals(destContact.Photos[0].PictureStream, photo.PictureStream))
                    {
                        destContact.Photos[0].PictureChangeType = ChangeType.None;
                    }
                    else
                    {
                        destContact.Photos[0].PictureChangeType = ChangeType.Update;
                        destContact.Photos[0].PictureStream = photo.PictureStream;
                    }
                }
                else
                {
                    // With no destination photo, the source PhotoLong object itself is added, and
                    // its change type is set to Add on that shared instance.
                    photo.PictureChangeType = ChangeType.Add;
                    destContact.Photos.Add(photo);
                }
            }
            else
            {
                // With no source photo and an existing destination photo, the photo is removed. A
                // missing or empty destination list is left alone.
                if (destContact.Photos != null && destContact.Photos.Count > 0)
                {
                    destContact.Photos[0].PictureStream = new byte[0];//删除相片
                    destContact.Photos[0].PictureChangeType = ChangeType.Delete;
                }
            }
            return destContact;
        }

        /// <summary>
        /// Merges a GoogleContact into an existing library Contact and returns it. Names and
        /// comment are overwritten, and the homepage website is added, updated or removed.
        /// Organizations are reconciled against Companies. In the e-mail, phone and postal lists,
        /// unmatched destination entries are removed, matched ones are updated in place and new
        /// ones appended, and a surviving destination entry that is already primary stays primary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Contact UpdateGoogleContact(GoogleContact srcContact, Contact destContact)
        {
            if (srcContact == null) throw new ArgumentNullException("srcContact");
            if (destContact == null) throw new ArgumentNullException("destContact");
            destContact.Name.GivenName = srcContact.ContactLong.Contact.FirstName;
            destContact.Name.FamilyName = srcContact.ContactLong.Contact.LastName;
            destContact.Name.AdditionalName = srcContact.ContactLong.Contact.MiddleName;
            destContact.Name.NamePrefix = srcContact.ContactLong.Contact.Prefix;
            destContact.Content = srcContact.ContactLong.Contact.Comment;

            // SingleOrDefault throws when the destination already holds more than one IsWebSite
            // website.
            Website website = destContact.ContactEntry.Websites.SingleOrDefault(x => x.Rel == ContactsRelationships.IsWebSite);
            if (website != null)
            {
                if (string.IsNullOrWhiteSpace(srcContact.ContactLong.Contact.Homepage))
                {
                    //移除
                    destContact.ContactEntry.Websites.Remove(website);
                }
                else
                {
                    //修改
                    website.Href = srcContact.ContactLong.Contact.Homepage;
                }
            }
            else if (!string.IsNullOrWhiteSpace(srcContact.ContactLong.Contact.Homepage)) //添加
                destContact.ContactEntry.Websites.Add(new Website
                {
                    Href = srcContact.ContactLong.Contact.Homepage,
                    Rel = ContactsRelationships.IsWebSite
                });

            // Organizations are reconciled by name. Destination organizations whose Name matches
            // no company are removed, and companies with no matching organization are appended as
            // other-rel entries. Both lists are materialized with ToList, so the loops below never
            // change Organizations while a query is still enumerating it.
            IList<organization> deleteOrganization = destContact.Organizations.Where(dest => srcContact.Companies.All(src => !dest.Name.EqualsIgnoreCase(src))).ToList();
            IList<string> saveCompanys = srcContact.Companies.Where(src => destContact.Organizations.All(dest => !dest.Name.EqualsIgnoreCase(src))).ToList();
            //解绑联系人已有的Organization 并且 联系人当前信息中没有的，即不显示
            foreach (organization organization in deleteOrganization)
            {
                destContact.Organizations.Remove(organization);
            }
            //添加更多组织
            foreach (string organization in saveCompanys)
            {
                //添加一个公司
                organization companyUnit = new organization {Name = organization, Rel = ContactsRelationships.IsOther};
                destContact.Organizations.Add(companyUnit);
            }

            //更新公司集合中的第一个组织为主组织，其他组织为其他组织
            if (destContact.Organizations.Count > 0)
            {
                // Whichever organization ends up first becomes the primary work organization and
                // takes the job title, even a blank one. Example: destination [A, B] and companies
                // [B, C] remove A and append C; B then becomes work, primary and titled, and C is
                // not primary.
                destContact.Organizations[0].Rel = ContactsRelationships.IsWork;
                destContact.Organizations[0].Primary = true;
                destContact.Organizations[0].Title = srcContact.ContactLong.Contact.JobTitle;
            }
            else if (!string.IsNullOrWhiteSpace(srcContact.ContactLong.Contact.JobTitle))
            {
                // A non-blank title with no organizations left gets its own nameless primary work
                // organization.
                destContact.Organizations.Add(new organization {Title = srcContact.ContactLong.Contact.JobTitle, Rel = ContactsRelationships.IsWork, Primary = true});
            }

            // Organizations after the first only have Primary cleared; their Rel is left as it
            // was.
            for (int i = 1; i < destContact.Organizations.Count; i++)
            {
                destContact.Organizations[i].Primary = false;
            }

            IList<EmailAddress> srcEmailAddresses = srcContact.ContactLong.EmailAddresses;

            // Destination e-mails whose address matches no source address are removed first, so
            // the primary check below sees only survivors. ToList keeps the removal loop from
            // changing Emails while the query enumerates it.
            IList<EMail> deleteEmailAddress = destContact.Emails
                .Where(dest => srcEmailAddresses.All(src => !src.Address.EqualsIgnoreCase(dest.Address)))
                .ToList();

            foreach (EMail mail in deleteEmailAddress)
            {
                destContact.Emails.Remove(mail);
            }

            // flag starts true if a surviving destination e-mail is already primary. In that case
            // that e-mail stays primary and no other entry is made primary here.
            bool flag = destContact.Emails.Any(x => x.Primary);
            // As in GoogleContactToContact, only defaults with a non-blank address count, because
            // blank source entries are skipped.
            bool hasDefault = srcContact.ContactLong.EmailAddresses.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.Address));
            foreach (EmailAddress emailAddress in srcContact.ContactLong.EmailAddresses)
            {
                if (string.IsNullOrWhiteSpace(emailAddress.Address)) continue;
                string relValue = null;
                // The label-to-rel mapping matches GoogleContactToContact: unrecognized labels
                // give a null rel, and blank labels give the other rel.
                if (!string.IsNullOrWhiteSpace(emailAddress.Label))
                    switch (emailAddress.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            relValue = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            relValue = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            relValue = ContactsRelationships.IsOther;
                            break;
                    }
                else
                    relValue = ContactsRelationships.IsOther;

                // Matching uses EqualsIgnoreCase on the address. SingleOrDefault throws if two
                // destination e-mails match one source address.
                var email = destContact.Emails.SingleOrDefault(e => e.Address.EqualsIgnoreCase(emailAddress.Address));
                if (email == null)
                {
                    email = new EMail {Address = emailAddress.Address, Primary = !(hasDefault || flag) || (!flag && emailAddress.IsDefault), Rel = relValue};
                    if (string.IsNullOrWhiteSpace(relValue))
                    {
                        email.Label = emailAddress.Label;
                    }

                    destContact.Emails.Add(email);
                }
                else
                {
                    // The address is rewritten, so the destination takes the source's spelling of
                    // a matched address.
                    email.Address = emailAddress.Address;
                    // A matched e-mail that is already primary stays primary while flag is set;
                    // otherwise the converter's first-default rule applies. Example: with a
                    // surviving primary x, flag starts true, so x stays primary and every other
                    // entry, new or matched, gets false.
                    email.Primary = (flag && email.Primary) || !(hasDefault || flag) || (!flag && emailAddress.IsDefault);
                    // Rel and Label are switched as a pair. A null rel moves the entry to a custom
                    // label, clearing Rel if it had no Label. A known rel moves it back, clearing
                    // Label if it had no Rel. An entry holding only one of the two ends holding
                    // only the one the source calls for.
                    if (string.IsNullOrEmpty(relValue))
                    {
                        if (email.Label == null)
                            email.Rel = null;
                        email.Label = emailAddress.Label;
                    }
                    else
                    {
                        if (email.Rel == null)
                            email.Label = null;
                        email.Rel = relValue;
                    }
                }

                if (email.Primary && !flag) flag = true;
            }

            IList<PELDEBEX.ServerCluster.Property.PhoneNumber> srcPhoneNumbers = srcContact.ContactLong.PhoneNumbers;

            // A destination phone survives only when its Value equals some source
            // FormatedFullNumber; the stored Value is compared as is, without parsing.
            IList<PhoneNumber> deletePhoneNumber = destContact.Phonenumbers
                .Where(dest => srcPhoneNumbers.All(src => !src.FormatedFullNumber.EqualsIgnoreCase(dest.Value)))
                .ToList();

            foreach (PhoneNumber phone in deletePhoneNumber)
            {
                destContact.Phonenumbers.Remove(phone);
            }

            // Phones reuse the e-mail primary rule. A surviving primary blocks any other;
            // otherwise the first usable default number, or the first usable number, becomes
            // primary.
            flag = destContact.Phonenumbers.Any(x => x.Primary);
            hasDefault = srcContact.ContactLong.PhoneNumbers.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.FormatedFullNumber));
            foreach (PELDEBEX.ServerCluster.Property.PhoneNumber phoneNumber in srcContact.ContactLong.PhoneNumbers)
            {
                if (string.IsNullOrWhiteSpace(phoneNumber.FormatedFullNumber)) continue;
                string relvalue = null;
                // The phone label mapping matches GoogleContactToContact, including the
                // English-only homepager label.
                if (!string.IsNullOrWhiteSpace(phoneNumber.Label))
                    switch (phoneNumber.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            relvalue = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            relvalue = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            relvalue = ContactsRelationships.IsOther;
                            break;
                        case "workmobile":
                        case "无线装置":
                            relvalue = ContactsRelationships.IsWorkMobile;
                            break;
                        case "homemobile":
                        case "移动电话":
                            relvalue = ContactsRelationships.IsMobile;
                            break;
                        case "workpager":
                        case "呼叫器":
                            relvalue = ContactsRelationships.IsWorkPager;
                            break;
                        case "homepager":
                            relvalue = ContactsRelationships.IsPager;
                            break;
                        case "mainphone":
                        case "公司电话":
                            relvalue = ContactsRelationships.IsMain;
                            break;
                    }
                else
                    relvalue = ContactsRelationships.IsOther;

                // The lookup uses the same Value-to-FormatedFullNumber key as the removal step.
                // SingleOrDefault throws if two destination numbers share it.
                var googlePhoneNumber = destContact.Phonenumbers.SingleOrDefault(e => e.Value.EqualsIgnoreCase(phoneNumber.FormatedFullNumber));
                if (googlePhoneNumber == null)
                {
                    googlePhoneNumber = new PhoneNumber
                    {
                        Value = phoneNumber.FormatedFullNumber,
                        Primary = !(hasDefault || flag) || (!flag && phoneNumber.IsDefault),
                        Rel = relvalue
                    };

                    if (string.IsNullOrWhiteSpace(relvalue))
                    {
                        googlePhoneNumber.Label = phoneNumber.Label;
                    }

                    destContact.Phonenumbers.Add(googlePhoneNumber);
                }
                else
                {
                    googlePhoneNumber.Value = phoneNumber.FormatedFullNumber;
                    // Same primary rule as the e-mail merge: an existing primary stays primary
                    // while flag is set.
                    googlePhoneNumber.Primary = (flag && googlePhoneNumber.Primary) || !(hasDefault || flag) || (!flag && phoneNumber.IsDefault);
                    // Rel and label switch the same way as for e-mails.
                    if (string.IsNullOrEmpty(relvalue))
                    {
                        if (googlePhoneNumber.Label == null)
                            googlePhoneNumber.Rel = null;
                        googlePhoneNumber.Label = phoneNumber.Label;
                    }
                    else
                    {
                        if (googlePhoneNumber.Rel == null)
                            googlePhoneNumber.Label = null;
                        googlePhoneNumber.Rel = relvalue;
                    }
                }

                if (googlePhoneNumber.Primary && !flag) flag = true;
            }

            IList<PostAddress> srcPostAddresses = srcContact.ContactLong.PostAddresses;

            // Postal addresses are matched field by field through IsPostAddressEquals, not by
            // their text form.
            IList<StructuredPostalAddress> deletePostAddress = destContact.PostalAddresses
                .Where(dest => srcPostAddresses.All(src => !IsPostAddressEquals(src, dest)))
                .ToList();

            foreach (StructuredPostalAddress address in deletePostAddress)
            {
                destContact.PostalAddresses.Remove(address);
            }

            // Same primary rule again: a surviving primary address blocks any other; otherwise the
            // first non-blank default, or the first non-blank address, becomes primary.
            flag = destContact.PostalAddresses.Any(x => x.Primary);
            hasDefault = srcContact.ContactLong.PostAddresses.Any(x => x.IsDefault && !string.IsNullOrWhiteSpace(x.ToString()));
            foreach (PostAddress postAddress in srcContact.ContactLong.PostAddresses)
            {
                if (string.IsNullOrWhiteSpace(postAddress.ToString())) continue;
                string relValue = null;
                if (!string.IsNullOrWhiteSpace(postAddress.Label))
                    switch (postAddress.Label.ToLowerInvariant())
                    {
                        case "work":
                        case "工作":
                            relValue = ContactsRelationships.IsWork;
                            break;
                        case "home":
                        case "家庭":
                            relValue = ContactsRelationships.IsHome;
                            break;
                        case "other":
                        case "其他":
                            relValue = ContactsRelationships.IsOther;
                            break;
                    }
                else
                    relValue = ContactsRelationships.IsOther;

                // Every '#' is removed from the postcode before it is written, as in
                // GoogleContactToContact.
                var postcode = !string.IsNullOrEmpty(postAddress.PostalCode) ? postAddress.PostalCode.Replace("#", "") : null;
                // SingleOrDefault throws if two destination addresses equal the same source
                // address.
                var structuredPostalAddress = destContact.PostalAddresses.SingleOrDefault(e => IsPostAddressEquals(postAddress, e));
                if (structuredPostalAddress == null)
                {
                    structuredPostalAddress = new StructuredPostalAddress
                    {
                        Country = postAddress.Country,
                        Region = postAddress.Province,
                        City = postAddress.City,
                        Street = postAddress.Street,
                        Postcode = postcode,
                        Pobox = postAddress.Additional,
                        Primary = !(hasDefault || flag) || (!flag && postAddress.IsDefault),
                        Rel = relValue
                    };

                    if (string.IsNullOrWhiteSpace(relValue))
                    {
                        structuredPostalAddress.Label = postAddress.Label;
                    }

                    destContact.PostalAddresses.Add(structuredPostalAddress);
                }
                else
                {
                    // A matched address has all six fields rewritten from the source, with the
                    // postcode in its '#'-free form.
                    structuredPostalAddress.Country = postAddress.Country;
                    structuredPostalAddress.Region = postAddress.Province;
                    structuredPostalAddress.City = postAddress.City;
                    structuredPostalAddress.Street = postAddress.Street;
                    structuredPostalAddress.Postcode = postcode;
                    structuredPostalAddress.Pobox = postAddress.Additional;
                    // Same primary rule as the e-mail and phone merges.
                    structuredPostalAddress.Primary = (flag && structuredPostalAddress.Primary) || !(hasDefault || flag) || (!flag && postAddress.IsDefault);
                    if (string.IsNullOrEmpty(relValue))
                    {
                        if (structuredPostalAddress.Label == null)
                            structuredPostalAddress.Rel = null;
                        structuredPostalAddress.Label = postAddress.Label;
                    }
                    else
                    {
                        if (structuredPostalAddress.Rel == null)
                            structuredPostalAddress.Label = null;
                        structuredPostalAddress.Rel = relValue;
                    }
                }

                if (structuredPostalAddress.Primary && !flag) flag = true;
            }

            return destContact;
        }

        /// <summary>
        /// Compares a PostAddress with a StructuredPostalAddress field by field, pairing Province
        /// with Region and Additional with Pobox. It returns false at the first pair that differs
        /// under EqualsIgnoreCase. Labels, rels and primary flags are not compared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsPostAddressEquals(PostAddress source, StructuredPostalAddress target)
        {
            if (!source.Country.EqualsIgnoreCase(target.Country)) return false;
            if (!source.Province.EqualsIgnoreCase(target.Region)) return false;
            if (!source.City.EqualsIgnoreCase(target.City)) return false;
            if (!source.Street.EqualsIgnoreCase(target.Street)) return false;
            if (!source.Additional.EqualsIgnoreCase(target.Pobox)) return false;
            if (!source.PostalCode.EqualsIgnoreCase(target.Postcode)) return false;
            return true;
        }

        /// <summary>
        /// Returns the text after the last '/' of an id URL. With no '/', LastIndexOf gives -1 and
        /// the whole string is returned; a trailing '/' gives an empty string. Example: "a/b/xyz"
        /// yields "xyz".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetId(string idUrl)
        {
            return idUrl.Substring(idUrl.LastIndexOf("/", StringComparison.Ordinal) + 1);
        }
    }
}
