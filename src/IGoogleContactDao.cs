/*
 * Declares the storage operations for GoogleContact records, in the same shape as the calendar
 * store. It covers lookup by Guid or by email address and Google id, saving, updating, listing per
 * address and the last update time.
 */
using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleContactDao
    {
        GoogleContact Load(Guid id);

        GoogleContact Load(string emailAddress, string googleId);

        GoogleContact Get(Guid id);

        GoogleContact Save(GoogleContact googleContact);

        GoogleContact Update(GoogleContact googleContact);

        IList<GoogleContact> LoadAll(string emailAddress);

        DateTime LoadLastUpdateTime(string emailAddress);


        GoogleContact SaveOrUpdate(GoogleContact googleContact);
    }
}
