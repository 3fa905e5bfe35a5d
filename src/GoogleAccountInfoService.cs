/*
 * Tests a Google refresh token and turns the account's calendars and Gmail labels into folder
 * objects, with all Google calls going through the injected API service. Calendars are mapped one
 * to one, with the primary calendar moved to the front. Email labels take two passes: the first
 * filters system labels, groups category labels under one synthetic parent and records user labels
 * by path in a map. The second pass, over all folders from shortest to longest path, looks up each
 * folder's parent path in that map and, if found, links the folder to it and renames it to the
 * rest of its path.
 */
using Google.Apis.Gmail.v1.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;
using CalendarEventReminder = Google.Apis.Calendar.v3.Data.EventReminder;

namespace PELDEBEX.ServerCluster.Sync.Google {
    public class GoogleAccountInfoService : IGoogleAccountInfoService {
        private readonly IGoogleAccountInfoApiService _googleAccountInfoApiService;

        public GoogleAccountInfoService(IGoogleAccountInfoApiService googleAccountInfoApiService) {
            _googleAccountInfoApiService = googleAccountInfoApiService;
        }

        /// <summary>
        /// Success means only that GetInboxLabel finished without throwing; any exception is caught
        /// and its message returned instead of being rethrown.
        /// </summary>
        public async Task<TestResult> Test(string refreshToken) {
            var testResult = new TestResult();

            try {
                await _googleAccountInfoApiService.GetInboxLabel(refreshToken);
                testResult.Successful = true;
            } catch (Exception e) {
                testResult.Message = e.Message;
                testResult.Successful = false;
            }

            return testResult;
        }

        public async Task<IList<GoogleCalendarFolder>> LoadAllCalendarFolders(string refreshToken) {
            var calendarListEntries = await _googleAccountInfoApiService.LoadAllCalendars(refreshToken);
            // The primary calendar is shown under the user's display name rather than its summary.
            var displayName = await _googleAccountInfoApiService.GetUserDisplayName(refreshToken);

            return calendarListEntries.Select(e => {
                    var result = new GoogleCalendarFolder {Id = e.Id, Path = e.Primary == true ? displayName : e.Summary, DefaultTimeZoneId = e.TimeZone, IsDefault = e.Primary == true, IsPrimary = e.Primary == true};

                    // A calendar with no default reminders gets null here, not an empty list.
                    result.Reminders = e.DefaultReminders?.Select(TransformEventReminder).ToList();

                    return result;
                }).OrderByDescending(e => e.IsDefault)
                .ToList();
        }

        private EventReminder TransformEventReminder(CalendarEventReminder e) {
            return new EventReminder {Method = e.Method.ParseEnum<ReminderType>(true), Minutes = e.Minutes};
        }

        /// <summary>
        /// Name and Path both start as the label name; later steps may overwrite either one.
        /// </summary>
        private GoogleEmailFolder TransformGmailEmailLabel(Label e) {
            return new GoogleEmailFolder {Id = e.Id, Path = e.Name, Name = e.Name};
        }

        public async Task<IList<GoogleEmailFolder>> LoadAllEmailFolders(string refreshToken) {
            var labels = await _googleAccountInfoApiService.LoadAllEmailLabels(refreshToken);

            var folderList = new List<GoogleEmailFolder>();
            var folderMap = new Dictionary<string, GoogleEmailFolder>();
            GoogleEmailFolder virtualParent = null;

            // Labels are handled in the order set by GoogleEmailLabelComparer, and that order
            // fixes the order of the returned list.
            foreach (var label in labels.OrderBy(e => e, new GoogleEmailLabelComparer())) {
                var isSystemLabel = label.Type.EqualsInvariant("system");
                if (isSystemLabel) {
                    var isParentLabel = label.Id.StartsWith("CATEGORY_", StringComparison.OrdinalIgnoreCase);
                    var includeLabel  = label.Id.EqualsInvariant("INBOX")       || label.Id.EqualsInvariant("IMPORTANT")    || label.Id.EqualsInvariant("UNREAD") ||
                                        label.Id.EqualsInvariant("STARRED")     || label.Id.EqualsInvariant("CATEGORY_FORUMS");

                    // A system label is kept only if it is in the list above or has a CATEGORY_
                    // id, and any label named CATEGORY_PERSONAL is dropped. CATEGORY_FORUMS
                    // matches both tests and is handled as a category.
                    if ((!includeLabel && !isParentLabel) || label.Name.EqualsInvariant("CATEGORY_PERSONAL")) {
                        continue;
                    }

                    if (isParentLabel) {
                        if (virtualParent == null) {
                            // The synthetic parent is created once, on the first category label.
                            // Its path is not a key in folderMap, so the second pass never gives
                            // it children.
                            virtualParent = new GoogleEmailFolder {Id = "virtual_parent", Name = "virtual_parent", Path = "CATEGORY_", CanSelect = false, HasChildren = true};
                            folderList.Add(virtualParent);
                        }

                        var folder = TransformGmailEmailLabel(label);
                        folder.ParentId = virtualParent.Id;
                        // For example CATEGORY_SOCIAL keeps "SOCIAL" after the prefix, which
                        // ToCapitalCase then converts.
                        folder.Name     = label.Name.Substring("CATEGORY_".Length).ToCapitalCase();

                        folderList.Add(folder);
                        continue;
                    }
                }

                GoogleEmailFolder item = TransformGmailEmailLabel(label);
                folderList.Add(item);

                // Only user labels go into folderMap, so system labels can never become parents.
                // Dictionary.Add throws if two user labels share a path.
                if (isSystemLabel) {
                    item.Name = item.Name.ToCapitalCase();
                    item.Path = item.Name;
                } else {
                    folderMap.Add(item.Path, item);
                }
            }

            // Both path helpers use folderMap, which holds all user labels from the start; the
            // length order only sets the order in which folders are processed.
            foreach (var emailFolder in folderList.OrderBy(e => e.Path.Length)) {
                string parentPath;
                string remainingPath;

                // Labels starting with [Imap] or the Japanese prefix are matched against the
                // longest known label prefix. All other labels are split at their last slash.
                if (IsNestableUserLabel(emailFolder.Path)) {
                    var result = GetExactParentAndExtractRemainingPath(emailFolder.Path, folderMap);

                    parentPath    = result.parentPath;
                    remainingPath = result.remainingPath;
                } else {
                    var result = GetTopParentAndExtractRemainingPath(emailFolder.Path);

                    parentPath    = result.parentPath;
                    remainingPath = result.remainingPath;
                }

                // If the computed parent is not a user label, the folder keeps its own name and no
                // ParentId. For example, for "Work/Projects" with "Work" present, Work gets
                // HasChildren and the child is renamed "Projects".
                if (parentPath != null && folderMap.TryGetValue(parentPath, out var parent)) {
                    parent.HasChildren = true;
                    emailFolder.Name   = remainingPath;
                    emailFolder.ParentId = parent.Id;
                }
            }

            return folderList;
        }

        private bool IsNestableUserLabel(string path) {
            return Regex.IsMatch(path, @"^\[Imap\].*") || Regex.IsMatch(path, "^相談件数.*");
        }

        /// <summary>
        /// 1. Get the parent label path (i.e. the substring up to the last slash, without trailing slashes).
        /// 2. Extract the remaining label path (i.e. the child label) after removing the parent path.
        /// </summary>
        private (string parentPath, string remainingPath) GetTopParentAndExtractRemainingPath(string path) {
            var lastIndexOfSlash = path.LastIndexOf("/", StringComparison.Ordinal);
            if (lastIndexOfSlash > -1) {
                var parentPath = path.Substring(0, lastIndexOfSlash);
                if (parentPath.Length == 0) {
                    // Example: "/a" has its only slash at index 0, so there is no parent.
                    return (null, path);
                } else if(parentPath.Length == 1) { // Starts with slash for the first occurrence
                    // Example: "a/b" gives ("a", "b"); for "a/" the lengths match, so the result
                    // is ("a", "/").
                    var remainingPath = path.Length == parentPath.Length + 1 ? path.Substring(1) : path.Substring(lastIndexOfSlash + 1);

                    return (parentPath, remainingPath);
                }

                // Required to check for ki and da (e.g. 相談件数/k/１３４７３１５２３０４３５１６５２９３６０５１４０１４８４５２７１１２７１０/i/＜商談履歴＞１３７０９２８１７３４９０１６００２８２２/d/＜商談概要＞)
                // Should only affect k and d folders
                while (parentPath.EndsWith("/")) {
                    // Example: "ab//c" first gives parent "ab/", which is trimmed to "ab" while
                    // the index moves back to 2, so the result is ("ab", "/c").
                    lastIndexOfSlash--;
                    parentPath = parentPath.Substring(0, parentPath.Length - 1);

                    // The loop stops at one character so that trimming can never leave an empty
                    // parent. For example "a//x" gives ("a", "/x").
                    if (parentPath.Length == 1) { // If no more paths to remove
                        break;
                    }
                }
                
                return (parentPath, path.Substring(lastIndexOfSlash + 1));
            }

            return (null, path);
        }

        /// <summary>
        /// 1. Get the closest exact parent label (i.e. the longest leading substring that is a known label path).  If it cannot be found, it means there is no parent for this child label.
        /// 2. Extract the remaining label path (i.e. the child label) after removing the parent path.
        /// </summary>
        private (string parentPath, string remainingPath) GetExactParentAndExtractRemainingPath(string path, IDictionary<string, GoogleEmailFolder> emailFolderMap) {
            // A one-character path has no shorter non-empty prefix to test.
            if (path.Length == 1) {
                return (null, path);
            }

            var parentPath = path;

            do {
                // One character is removed from the end on each pass, so the first hit is the
                // longest proper prefix that is a key. The remainder keeps the separator: with
                // "[Imap]" in the map, "[Imap]/Sent" gives ("[Imap]", "/Sent").
                parentPath = parentPath.Substring(0, parentPath.Length - 1);

                if (emailFolderMap.TryGetValue(parentPath, out _)) {
                    return (parentPath, path.Substring(parentPath.Length));
                }
            } while (parentPath.Length > 1);

            // Every prefix down to one character was checked and none is a user label path.
            return (null, path);
        }
    }
}
