/*
 * Declares contact operations on the Google.Contacts types: loading, saving, updating and deleting
 * contacts, and reading, replacing or removing their photos as byte arrays. It also covers listing
 * groups, fetching two named groups and running a sync test that returns a TestResult.
 */
using Google.Contacts;
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Email.Capture;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleContactService
    {
        IList<Contact> LoadAll(DateTime startTime);

        Contact Load(string id);

        Contact Save(Contact contact);

        Contact Update(Contact contact);

        void Delete(string id);


        byte[] GetPhoto(Contact contact);

        void UpdatePhoto(Contact contact, byte[] photoBytes);

        void DeletePhoto(Contact contact);


        TestResult TestGoogleSync();

        IList<Group> LoadAllGroups();

        Group LoadJalneLixGroup();

        Group LoadMyContactsGroup();
    }
}
