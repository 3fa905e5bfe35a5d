/*
 * Loads the JalneLix calendar headers for an account and reports the values used to tell one
 * header from another. LoadAllJalneLixHeaders asks ICalendarSyncService for headers, passing the
 * timestamp stored in the original header info. It indexes the results by Id and writes the newest
 * timestamp it sees into the updating header info. GetDistinctions returns the header's UId when
 * one is present.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;
   using System.Collections.Generic;
   using System.Threading.Tasks;

   using PELDEBEX.ServerCluster.Module;
   using PELDEBEX.ServerCluster.Object;
   using PELDEBEX.ServerCluster.Sync.Integration;
   using PELDEBEX.ServerCluster.Sync.Import;

   public class GoogleCalendarSyncJalneLixHeaderService :
      DefaultSyncJalneLixHeaderService<Guid, JalneLixCalendarHeader, JalneLixCalendarSyncHeaderInfo>,
      IGoogleCalendarSyncJalneLixHeaderService
   {
      private readonly ICalendarSyncService CalendarSyncService;

      #region Constructors

      public GoogleCalendarSyncJalneLixHeaderService(ICalendarSyncService calendarSyncService)
      {
         CalendarSyncService = calendarSyncService;
      }

      #endregion

      #region Public Methods

      public override async Task<IDictionary<Guid, JalneLixCalendarHeader>> LoadAllJalneLixHeaders(AccountBase account, JalneLixCalendarSyncHeaderInfo originalBaseSyncHeaderInfo, JalneLixCalendarSyncHeaderInfo updatingBaseSyncHeaderInfo)
      {
         // The query reads the timestamp from the original info, while the loop writes to the
         // updating one, so the query bound stays fixed as the maximum advances.
         var calendarHeaders = await CalendarSyncService.LoadAllHeaders(account.OwnerId, originalBaseSyncHeaderInfo.LastLoadMaxCalendarTimestamp).ConfigureAwait(false);
         IDictionary<Guid, JalneLixCalendarHeader> calendarHeaderById = new Dictionary<Guid, JalneLixCalendarHeader>();

         foreach (var calendarHeader in calendarHeaders)
         {
            // Keeps a running maximum. For example, starting at 100 with headers stamped 150 and
            // 120, it ends at 150. If no header is newer than the starting value, it stays
            // unchanged.
            if (updatingBaseSyncHeaderInfo.LastLoadMaxCalendarTimestamp < calendarHeader.Timestamp)
            {
               updatingBaseSyncHeaderInfo.LastLoadMaxCalendarTimestamp = calendarHeader.Timestamp;
            }

            // Dictionary.Add throws ArgumentException if two headers share an Id.
            calendarHeaderById.Add(calendarHeader.Id, calendarHeader);
         }

         return calendarHeaderById;
      }

      public override IList<string> GetDistinctions(JalneLixCalendarHeader currentJalneLixHeader)
      {
         var distinctions = new List<string>();

         // A null, empty or whitespace UId yields an empty list.
         if (false == string.IsNullOrWhiteSpace(currentJalneLixHeader.UId))
         {
            distinctions.Add(currentJalneLixHeader.UId);
         }

         return distinctions;
      }

      #endregion
   }
}
