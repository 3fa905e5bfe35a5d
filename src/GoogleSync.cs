/*
 * Binds the generic sync engine's source and destination steps to Google and JalneLix hooks and
 * does no syncing of its own. Each sealed engine override forwards to a matching virtual hook and
 * adds debug logging. An add creates the entity on the other side first and its header second, and
 * skips the header when the hook returns a default entity. An update pushes the entity and passes
 * the returned time to the opposite header's update. A delete removes the entity before its
 * header, and because the overrides are sealed, a subclass can supply the hooks but not change
 * this order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Adapts the generic SyncEngine to Google and JalneLix. Google is the source side and JalneLix
    /// the destination. Engine overrides are sealed and delegate to virtual hooks, which by default
    /// return defaults or do nothing. Subclasses must override the hooks for any real work.
    /// </summary>
    public class GoogleSync<THeaderGoogle, THeaderJalneLix, TEntityGoogle, TEntityJalneLix>
        : SyncEngine<
        THeaderGoogle, THeaderJalneLix, GoogleSyncHeaderPair<THeaderGoogle, THeaderJalneLix>,
        GoogleSyncExclusion, ObjectSyncExclusion,
        TEntityGoogle, TEntityJalneLix, string, Guid>
        where THeaderGoogle : GoogleSyncHeader
        where THeaderJalneLix : JalneLixGoogleSyncHeader
        where TEntityGoogle : IGoogleSyncEntity
        where TEntityJalneLix : IGoogleSyncEntity
    {

        #region Variables

        /// <summary>
        /// The logger is resolved from the type that declares this initializer, so subclasses log
        /// under that type rather than their own.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Sync Abstract 

        #region GetGoogleAndJalneLixHeaders (Custom)
        /// <summary>
        /// By default both lists are empty, so the engine has no headers to compare until a
        /// subclass supplies them.
        /// </summary>
        protected virtual void GetGoogleAndJalneLixHeaders(out IList<THeaderGoogle> headerSrcList, out IList<THeaderJalneLix> headerDestList)
        {
            headerSrcList = new List<THeaderGoogle>();
            headerDestList = new List<THeaderJalneLix>();
        }
        #endregion

        #region GetGoogleAndJalneLixExclusionLists (Custom) 

        /// <summary>
        /// By default both exclusion lists are empty, so nothing is excluded from the sync.
        /// </summary>
        protected virtual void GetGoogleAndJalneLixExclusionLists(out IList<GoogleSyncExclusion> exclusionSrcList, out IList<ObjectSyncExclusion> exclusionDestList)
        {
            exclusionSrcList = new List<GoogleSyncExclusion>();
            exclusionDestList = new List<ObjectSyncExclusion>();
        }

        #endregion

        #region AddGoogleHeader (Sync Entity Src to Dest Step 1)

        /// <summary>
        /// Called by AddDestEntityToSrc after a JalneLix entity was created in Google. Its return
        /// value is not used there.
        /// </summary>
        protected virtual THeaderGoogle AddGoogleHeader(TEntityGoogle entityGoogle, THeaderJalneLix headerJalneLix)
        {
            return default(THeaderGoogle);
        }
        #endregion

        #region AddJalneLixHeader (Sync Entity Dest to Src Step 1)

        /// <summary>
        /// Called by AddSrcEntityToDest after a Google entity was added to JalneLix. The returned
        /// header is ignored there.
        /// </summary>
        protected virtual THeaderJalneLix AddJalneLixHeader(TEntityJalneLix entityJalneLix, THeaderGoogle headerGoogle)
        {
            return default(THeaderJalneLix);
        }
        #endregion

        #region UpdateGoogleHeader (Sync Entity Google to Destination Step 4)
        /// <summary>
        /// Receives the time returned by UpdateJalneLixEntityToGoogle, together with the JalneLix
        /// header, so the Google header can be stamped with it.
        /// </summary>
        protected virtual void UpdateGoogleHeader(THeaderGoogle headerGoogle, THeaderJalneLix headerJalneLix, DateTime lastModified)
        {
        
        }
        #endregion

        #region UpdateJalneLixHeader (Sync Entity Destination to Google Step 4)
        /// <summary>
        /// Gets the Google header as well, so both sides are available when the JalneLix header
        /// records the update time.
        /// </summary>
        protected virtual void UpdateJalneLixHeader(THeaderJalneLix headerJalneLix, THeaderGoogle headerGoogle, DateTime lastModified)
        {
           
        }
        #endregion

        #region DeleteGoogleHeader

        /// <summary>
        /// Runs only after DeleteEntityFromGoogle has returned, within DeleteEntityFromSrc.
        /// </summary>
        protected virtual void DeleteGoogleHeader(THeaderGoogle headerGoogle)
        {
           
        }
        #endregion

        #region DeleteJalneLixHeader

        /// <summary>
        /// Runs only after DeleteEntityFromJalneLix has returned, within DeleteEntityFromDest.
        /// </summary>
        protected virtual void DeleteJalneLixHeader(THeaderJalneLix headerJalneLix)
        {
          
        }
        #endregion

        #region LoadEntityFromGoogle

        /// <summary>
        /// Unless overridden, the engine receives default(TEntityGoogle) as the loaded entity.
        /// </summary>
        protected virtual TEntityGoogle LoadEntityFromGoogle(THeaderGoogle headerGoogle)
        {
            return default(TEntityGoogle);
        }

        #endregion

        #region LoadEntityFromJalneLix

        protected virtual TEntityJalneLix LoadEntityFromJalneLix(THeaderJalneLix headerJalneLix)
        {
            return default(TEntityJalneLix);
        }

        #endregion

        #region AddJalneLixEntityToGoogle

        /// <summary>
        /// Returning the default value signals that nothing was created. AddDestEntityToSrc then
        /// logs a skip and adds no Google header.
        /// </summary>
        protected virtual TEntityGoogle AddJalneLixEntityToGoogle(TEntityJalneLix entityJalneLix)
        {
            return default(TEntityGoogle);
        }

        #endregion

        #region AddGoogleEntityToJalneLix

        /// <summary>
        /// Returning the default value makes AddSrcEntityToDest log a skip and add no JalneLix
        /// header.
        /// </summary>
        protected virtual TEntityJalneLix AddGoogleEntityToJalneLix(TEntityGoogle entityGoogle)
        {
            return default(TEntityJalneLix);
        }

        #endregion

        #region UpdateJalneLixEntityToGoogle

        /// <summary>
        /// Its result goes unchanged to UpdateGoogleHeader. The default is DateTime.MinValue.
        /// </summary>
        protected virtual DateTime UpdateJalneLixEntityToGoogle(TEntityJalneLix entityJalneLix, THeaderGoogle headerGoogle)
        {
            return default(DateTime);
        }

        #endregion

        #region UpdateGoogleEntityToJalneLix

        /// <summary>
        /// As with the JalneLix-to-Google update, the returned time becomes the JalneLix header's
        /// last-modified value.
        /// </summary>
        protected virtual DateTime UpdateGoogleEntityToJalneLix(TEntityGoogle entitySrc, THeaderJalneLix headerDest)
        {
            // The default result, DateTime.MinValue, is what UpdateJalneLixHeader receives unless
            // this is overridden.
            return default(DateTime);
        }

        #endregion

        #region DeleteEntityFromGoogle

        /// <summary>
        /// This function is called inside the Delete sync.  There could be a deleted event meaning that 
        /// GoogleCalendarItem store will be null.  The Google Calendar Id is available through the header though.
        /// </summary>
        /// <param name="headerSrc"></param>
        /// <param name="headerDest"></param>
        protected virtual void DeleteEntityFromGoogle(THeaderGoogle headerSrc, THeaderJalneLix headerDest)
        {
        }

        #endregion

        #region DeleteEntityFromJalneLix

        /// <summary>
        ///  This function is called inside the Delete sync.  There could be a deleted event meaning that 
        /// GoogleCalendarItem store will be null.  The Google Calendar Id is available through the header though.
        /// </summary>
        /// <param name="headerDest"></param>
        /// <param name="headerSrc"></param>
        protected virtual void DeleteEntityFromJalneLix(THeaderJalneLix headerDest, THeaderGoogle headerSrc)
        {
        }

        #endregion

        #endregion

        #region Sync Step 1 (Pull Any New Items From Google and JalneLix)

        #region GetAllHeaders

        /// <summary>
        /// Retrieve all JalneLix and Google Headers
        /// </summary>
        /// <param name="headerSrcList"></param>
        /// <param name="headerDestList"></param>
        protected sealed override void GetAllHeaders(out IList<THeaderGoogle> headerSrcList, out IList<THeaderJalneLix> headerDestList)
        {
            // The engine's source list is filled with Google headers and its destination list with
            // JalneLix headers, matching the class's type parameters.
            GetGoogleAndJalneLixHeaders(out headerSrcList, out headerDestList);
        }

        #endregion

        #region GetExclusionLists

        protected sealed override void GetExclusionLists(out IList<GoogleSyncExclusion>exclusionSrcList, out IList<ObjectSyncExclusion> exclusionDestList)
        {
            GetGoogleAndJalneLixExclusionLists(out exclusionSrcList, out exclusionDestList);
        }

        #endregion

        #region LoadEntityFromSrc

        protected sealed override TEntityGoogle LoadEntityFromSrc(THeaderGoogle headerSrc)
        {
            return LoadEntityFromGoogle(headerSrc);
        }

        #endregion

        #region LoadEntityFromDest

        protected sealed override TEntityJalneLix LoadEntityFromDest(THeaderJalneLix headerDest)
        {
            return LoadEntityFromJalneLix(headerDest);
        }

        #endregion

        #region AddEntityToDestination (Sync Src Entity to Destination)

        /// <summary>
        /// Creates new entity on the destination
        /// </summary>
        /// <param name="entityGoogle"></param>
        /// <param name="headerGoogle"></param>
        protected sealed override void AddSrcEntityToDest(TEntityGoogle entityGoogle, THeaderGoogle headerGoogle)
        {
            // The new JalneLix entity, not the Google one, is what AddJalneLixHeader receives,
            // together with the Google header.
            var appt = AddGoogleEntityToJalneLix(entityGoogle);

            // EqualityComparer is used because the entity types are constrained only to an
            // interface. It covers both a null reference and an all-default struct.
            if (EqualityComparer<TEntityJalneLix>.Default.Equals(default(TEntityJalneLix), appt))
            {
                log.DebugFormat("Google Change > JalneLix - Can't Add Entity (Skipping): {0}", 
                    GetSrcDisplayTitle(entityGoogle));
            }
            else
            {
                log.DebugFormat("Google Change > JalneLix - Add Entity: {0}", GetSrcDisplayTitle(entityGoogle));

                log.Debug("Google Change > JalneLix - Add JalneLix Header");
                // The header is added only after the entity exists, and the header this returns is
                // not kept.
                AddJalneLixHeader(appt, headerGoogle);
                log.Debug("Google Change > JalneLix - Add JalneLix Header Completed");
            }
        }

        #endregion

        #region AddDestEntityToSrc (Sync Destination to Source Entity)

        /// <summary>
        /// Creates new entity on the source
        /// </summary>
        /// <param name="entityJalneLix"></param>
        /// <param name="headerJalneLix"></param>
        protected sealed override void AddDestEntityToSrc(TEntityJalneLix entityJalneLix, THeaderJalneLix headerJalneLix)
        {
            // Creation in Google comes first, because the Google header is built from the entity
            // this returns.
            var googleEvent = AddJalneLixEntityToGoogle(entityJalneLix);
            // A default Google entity skips creation of the header, mirroring the JalneLix side.
            if (EqualityComparer<TEntityGoogle>.Default.Equals(default(TEntityGoogle), googleEvent)) 
            {
                log.DebugFormat("JalneLix Change > Google - Can't Add Entity (Skipping): {0}",
                    GetDestDisplayTitle(entityJalneLix));
            } 
            else 
            {
                log.DebugFormat("JalneLix Change > Google - Add Entity: {0}", GetDestDisplayTitle(entityJalneLix));

                log.Debug("JalneLix Change > Google - Adding Google Header");
                AddGoogleHeader(googleEvent, headerJalneLix);
                log.Debug("JalneLix Change > Google - Adding Google Header Completed");
            }
        }

        #endregion 

        #region UpdateSrcEntityToDest (Sync Entity Google to Destination)

        /// <summary>
        /// Updates the header and entity information
        /// </summary>
        /// <param name="entityGoogle"></param>
        /// <param name="pair"></param>
        protected sealed override void UpdateSrcEntityToDest(TEntityGoogle entityGoogle, GoogleSyncHeaderPair<THeaderGoogle, THeaderJalneLix> pair)
        {
            // The entity update runs first because the time it returns is what the JalneLix header
            // update records.
            var lastModified = UpdateGoogleEntityToJalneLix(entityGoogle, pair.HeaderDest);

            log.DebugFormat("Google-JalneLix LastModified: {0}", lastModified);

            log.Debug("Google-JalneLix Update JalneLix Header");
            UpdateJalneLixHeader(pair.HeaderDest, pair.HeaderSrc, lastModified);
            log.Debug("Google-JalneLix Update JalneLix Header Completed");
        }

        #endregion

        #region UpdateDestToSrc (Sync Entity Destination to Google)

        /// <summary>
        /// Synchronize JalneLix to Google
        /// </summary>
        /// <param name="entityJalneLix"></param>
        /// <param name="pair"></param>
        protected sealed override void UpdateDestEntityToSrc(TEntityJalneLix entityJalneLix, GoogleSyncHeaderPair<THeaderGoogle, THeaderJalneLix> pair)
        {
            // Same order in the other direction: the Google entity is updated first, and its
            // returned time goes to the Google header.
            var lastModified = UpdateJalneLixEntityToGoogle(entityJalneLix, pair.HeaderSrc);

            log.DebugFormat("JalneLix-Google LastModified: {0}", lastModified);

            log.Debug("JalneLix-Google UpdateGoogleHeader");
            UpdateGoogleHeader(pair.HeaderSrc, pair.HeaderDest, lastModified);
            log.Debug("JalneLix-Google UpdateGoogleHeader Completed");

        }
        #endregion

        #region DeleteEntityFromSrc

        /// <summary>
        /// Removes the entity
        /// </summary>
        /// <param name="pair"></param>
        protected sealed override void DeleteEntityFromSrc(GoogleSyncHeaderPair<THeaderGoogle, THeaderJalneLix> pair)
        {
            // Both headers are passed to the hook. The Google header is deleted only after this
            // call returns, so an exception here leaves the header in place.
            DeleteEntityFromGoogle(pair.HeaderSrc, pair.HeaderDest);
            
            // pair.HeaderSrc is read for its Id here, so it must be non-null on this path.
            log.DebugFormat("Google - Delete Google Entity: {0}", GetIdLog(pair.HeaderSrc.Id));

            log.Debug("Google - Delete Google Header");
            DeleteGoogleHeader(pair.HeaderSrc);
            log.Debug("Google - Delete Google Header Completed");

        }
        #endregion

        #region DeleteEntityFromDest

        /// <summary>
        /// Removed the entity
        /// </summary>
        /// <param name="pair"></param>
        protected sealed override void DeleteEntityFromDest(GoogleSyncHeaderPair<THeaderGoogle, THeaderJalneLix> pair)
        {
            // The JalneLix entity is deleted before its header, for the same retry reason as on the
            // Google side.
            DeleteEntityFromJalneLix(pair.HeaderDest, pair.HeaderSrc);

            // pair.HeaderDest must be non-null here, since its Id is read for the log.
            log.DebugFormat("JalneLix - Delete JalneLix Entity: {0}", GetIdLog(pair.HeaderDest.Id));
            
            log.Debug("JalneLix - Delete JalneLix Header");
            DeleteJalneLixHeader(pair.HeaderDest);
            log.Debug("JalneLix - Delete JalneLix Header Completed");

        }
        #endregion

        #region Sync Abstract Override Methods

        protected override String GetHeaderSrcLog(THeaderGoogle header)
        {
            // A null header gives an empty string, so logging a pair that is missing one side
            // still produces a line.
            if (header == null)
                return "";

            return string.Format("Google - GoogleId: {0} | LastModified: {1} | LastSync: {2} | IsDeleted: {3}",
                GetIdLog(header.Id), header.LastModified,
                header.LastSync, header.IsDeleted ? "TRUE" : "FALSE");
        }

        /// <summary>
        /// Uses the same null handling and field order as the source header log.
        /// </summary>
        protected override String GetHeaderDestLog(THeaderJalneLix header)
        {
            if (header == null)
                return "";

            // The JalneLix header log reuses the "Google - GoogleId" label, so source and
            // destination lines look alike in logs.
            return string.Format("Google - GoogleId: {0} | LastModified: {1} | LastSync: {2} | IsDeleted: {3}",
                GetIdLog(header.Id), header.LastModified,
                header.LastSync, header.IsDeleted ? "TRUE" : "FALSE");
        }

        protected override string GetSrcDisplayTitle(TEntityGoogle entitySrc)
        {
            // Uses the entity's DisplayTitle from the shared interface for add and skip log lines.
            return entitySrc.DisplayTitle;
        }

        protected override string GetDestDisplayTitle(TEntityJalneLix entityDest)
        {
            return entityDest.DisplayTitle;
        }
        #endregion

        #endregion
    }
}
