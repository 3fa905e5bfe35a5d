/*
 * Acts as the internal-side entity service for Google email sync: Save accepts an email and
 * returns it unchanged, Get, Update and Delete throw NotSupportedException, and the remaining
 * members derive an id and a header from a JalneLixEmail.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailSyncJalneLixEntityService :
        DefaultSyncJalneLixEntityService<System.Guid, JalneLixEmailHeader, JalneLixEmail>,
        IGoogleEmailSyncJalneLixEntityService
    {
        public override Task<JalneLixEmail> Get(AccountBase account, System.Guid id)
        {
            throw new NotSupportedException();
        }

        public override async Task<JalneLixEmail> Save(AccountBase account, JalneLixEmail entity)
        {
            // Nothing is stored; awaiting the completed task only satisfies the async signature.
            await Task.CompletedTask;
            return entity;
        }

        public override Task<JalneLixEmail> Update(AccountBase account, JalneLixEmail entity)
        {
            throw new NotSupportedException();
        }

        public override Task Delete(AccountBase account, System.Guid id)
        {
            throw new NotSupportedException();
        }

        public override System.Guid GetId(JalneLixEmail entity)
        {
            return entity.Id;
        }

        public override JalneLixEmailHeader GetEntityHeader(AccountBase account,
            JalneLixEmail entity,
            bool isDeleteOperation)
        {
            // Timestamp is the current UTC time, not a value from the email, so repeated calls for
            // one entity give differing headers.
            return new JalneLixEmailHeader()
            {
                Id = entity.Id,
                Timestamp = DateTime.UtcNow,
                IsRemoved = isDeleteOperation
            };
        }
    }
}
