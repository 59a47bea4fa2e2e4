/*
 * Builds the searchable pick lists of jobs and of service items for the current account's org, and
 * turns description markup into plain text or into a Xamarin.Forms label with links. Both list
 * builders clear the caller's list, return early when no account is current, may add a Recently
 * Used block between separator rows and a None row, then append the full items. The service item
 * builder also drops items whose job access control blocks the current job. FilterDescription and
 * FormatDescription walk the same regex matches from GetDescriptionMatches. The permission helpers
 * check a Xamarin.Essentials permission, request it only when not yet granted, and report whether
 * it ended up granted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Geofence;
using Plugin.Geofence.Abstractions;
using NorriNo.Business;
using static NorriNo.Controls.ItemSearchPage;
using PelbeRa.Core.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorriNo.Helpers
{
    public class AppHelper
    {
        /// <summary>
        /// Static and shared across callers; inside BuildAvailableServiceItemList the parameter of
        /// the same name hides it, so that method neither reads nor sets this property.
        /// </summary>
        public static ServiceItem SelectedServiceItem { get; set; }

        public AppHelper()
        {
        }

        /// <summary>
        /// Displays the available job list for preclocking in.
        /// </summary>
        /// <param name="AvailableJobs"></param>
        /// <param name="SelectedJob"></param>
        /// <param name="isPlainList"></param>
        /// <param name="pageForClockIn"></param>
        public static void BuildAvailableJobList(List<SearchableItem> AvailableJobs, Job SelectedJob, bool isPlainList, bool pageForClockIn)
        {
            // The caller's list is filled in place; clearing first means a call with no current
            // account leaves it empty.
            AvailableJobs.Clear();

            if (Business.AccountManager.Instance.CurrentAccount == null)
                return;

            OrgCon orgCon = Business.AccountManager.Instance.CurrentAccount.OrgCon;
            AppSettings settings = orgCon.AppSettings;

            if (!isPlainList)
            {
                List<Job> recentlyUsedJobs = Business.AccountManager.Instance.CurrentAccount.RecentlyUsedJobs;

                // The recent block appears only when there are recent jobs and the org offers more
                // jobs than MinJobCountForRecentListToActivate; with a limit of 10, 10 available
                // jobs give no block but 11 do.
                if (recentlyUsedJobs.Count > 0 && orgCon.AvailableJobs.Count > settings.MinJobCountForRecentListToActivate)
                {
                    // Walks backwards so RemoveAt(j) shifts only entries already visited. Each
                    // kept entry is replaced by the matching org job, so the account's stored list
                    // is updated in place and later shows current job data.
                    for (int j = recentlyUsedJobs.Count - 1; j >= 0; j--)
                    {
                        Job recentlyUsedJob = recentlyUsedJobs[j];
                        bool bFound = false;
                        foreach (Job job in orgCon.AvailableJobs)
                        {
                            if (job.Guid.Equals(recentlyUsedJob.Guid))
                            {
                                bFound = true;
                                recentlyUsedJobs[j] = job;
                                break;
                            }
                        }

                        if (!bFound)
                            recentlyUsedJobs.RemoveAt(j); // Remove jobs from the recent list which are no longer assigned to employee.
                    }

                    if (recentlyUsedJobs.Count > 0)
                    {
                        AvailableJobs.Add(new SearchableItem("Recently Used", null)
                        {
                            Template = "separator",
                            IgnoreForSearch = true
                        });
                        // Runs from the last entry to the first, so the entry at the end of the
                        // stored list is shown at the top.
                        for (int i = recentlyUsedJobs.Count - 1; i >= 0; --i)
                        {
                            Job job = recentlyUsedJobs[i];
                            // Recent rows are flagged IgnoreForSearch like the separators; the
                            // same jobs are added again in the full list below.
                            AvailableJobs.Add(new SearchableItem(job.GetDisplayValue(orgCon.Settings.JobDisplayFormat), job.Description, job)
                            {
                                IgnoreForSearch = true,
                                ShowDescription = orgCon.Employee.CanViewJobDetails && !String.IsNullOrEmpty(job.Description)
                            });
                        }

                        AvailableJobs.Add(new SearchableItem("", null)
                        {
                            Template = "separator",
                            IgnoreForSearch = true
                        });
                    }
                }

                // None job is only valid for selecting for job selection filtering
                if (orgCon.GetJobSetting() == PelbeRa.JobSetting.Optional && orgCon.AvailableJobs.Count > 0)
                    AvailableJobs.Add(new SearchableItem("None", null));
            }

            // Outside clock-in the list shows every job from getAllVisibleJobs; for clock-in it
            // shows the org's AvailableJobs.
            if (!pageForClockIn)
            {
                List<Job> availableJobs = orgCon.getAllVisibleJobs();
                foreach (Job job in availableJobs)
                {
                    AvailableJobs.Add(new SearchableItem(job.GetDisplayValue(orgCon.Settings.JobDisplayFormat), job.Description, job)
                    {
                        ShowDescription = orgCon.Employee.CanViewJobDetails && !String.IsNullOrEmpty(job.Description)
                    });
                }
            }
            else
            {
                foreach (Job job in orgCon.AvailableJobs)
                {
                    AvailableJobs.Add(new SearchableItem(job.GetDisplayValue(orgCon.Settings.JobDisplayFormat), job.Description, job)
                    {
                        ShowDescription = orgCon.Employee.CanViewJobDetails && !String.IsNullOrEmpty(job.Description)
                    });

                    if (SelectedJob != null)
                    {
                        if (SelectedJob.Guid.Equals(job.Guid))
                            SelectedJob = job;
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether the current job rules a service item out. With BlockUnassigned and
        /// assigned jobs {A}: job A passes, job B or no job is blocked. With BlockAssigned and {A}:
        /// job A is blocked, job B or no job passes. Any other access control type never blocks.
        /// </summary>
        static bool IsServiceItemAssignmentBlocking(OrgCon orgCon, ServiceItem serviceItem, Guid? currentJobGuid)
        {
            if (serviceItem.JobAccessControl == JobAcccessControlType.BlockUnassigned &&
                (currentJobGuid == null || !serviceItem.JobAssignment.JobGuids.Contains((Guid)currentJobGuid)))
                return true;
            if (serviceItem.JobAccessControl == JobAcccessControlType.BlockAssigned &&
                currentJobGuid != null &&
                serviceItem.JobAssignment.JobGuids.Contains((Guid)currentJobGuid))
                return true;
            return false;
        }

        /// <summary>
        /// Returns true when no account is current. Otherwise the result is true only when, in the
        /// clock-in branch, SelectedServiceItem matches a service item that was not blocked and so
        /// made it into the list; the other branch always returns false.
        /// </summary>
        public static Boolean BuildAvailableServiceItemList(List<SearchableItem> AvailableServiceItems, ServiceItem SelectedServiceItem, Guid? currentJobGuid, bool isPlainList, bool isNoneAllowed, bool pageForClockIn)
        {
            AvailableServiceItems.Clear();

            if (Business.AccountManager.Instance.CurrentAccount == null)
                return true;

            OrgCon orgCon = Business.AccountManager.Instance.CurrentAccount.OrgCon;
            AppSettings settings = orgCon.AppSettings;
            var serviceItems = orgCon.AvailableServiceItems;

            if (!isPlainList)
            {
                List<ServiceItem> recentlyUsedServiceItems = Business.AccountManager.Instance.CurrentAccount.RecentlyUsedServiceItems;

                // Uses the same MinJobCountForRecentListToActivate threshold as the job list,
                // compared against the number of service items.
                if (recentlyUsedServiceItems.Count > 0 && orgCon.AvailableServiceItems.Count > settings.MinJobCountForRecentListToActivate)
                {
                    for (int j = recentlyUsedServiceItems.Count - 1; j >= 0; j--)
                    {
                        ServiceItem recentlyUsedServiceItem = recentlyUsedServiceItems[j];
                        bool bFound = false;
                        foreach (ServiceItem serviceItemLocal in orgCon.AvailableServiceItems)
                        {
                            if (serviceItemLocal.Guid.Equals(recentlyUsedServiceItem.Guid))
                            {
                                // A recent item that the current job blocks leaves bFound false,
                                // so it is removed from the account's stored recent list, not just
                                // hidden for this call.
                                if (IsServiceItemAssignmentBlocking(orgCon, serviceItemLocal, currentJobGuid))
                                    break;
                                bFound = true;
                                recentlyUsedServiceItems[j] = serviceItemLocal;
                                break;
                            }
                        }

                        if (!bFound)
                            recentlyUsedServiceItems.RemoveAt(j); // Remove jobs from the recent list which are no longer assigned to employee.
                    }

                    if (recentlyUsedServiceItems.Count > 0)
                    {
                        AvailableServiceItems.Add(new SearchableItem("Recently Used", null)
                        {
                            Template = "separator",
                            IgnoreForSearch = true
                        });

                        for (int i = recentlyUsedServiceItems.Count - 1; i >= 0; --i)
                        {
                            ServiceItem serviceItem = recentlyUsedServiceItems[i];
                            AvailableServiceItems.Add(new SearchableItem(serviceItem.GetDisplayValue(orgCon.Settings.ServiceItemDisplayFormat), serviceItem.Description, serviceItem)
                            {
                                IgnoreForSearch = true,
                                ShowDescription = orgCon.Employee.CanViewServiceItemDetails && !String.IsNullOrEmpty(serviceItem.Description)
                            });
                        }

                        AvailableServiceItems.Add(new SearchableItem("", null)
                        {
                            Template = "separator",
                            IgnoreForSearch = true
                        });
                    }
                }

                // The None row depends only on the caller's isNoneAllowed, and like the recent
                // block it is skipped for plain lists.
                if (isNoneAllowed)
                    AvailableServiceItems.Add(new SearchableItem("None", null));
            }

            bool IsCurrentItemStillValid = false;
            if (!pageForClockIn)
            {
                List<ServiceItem> availableServiceItems = orgCon.getAllVisibleServiceItems();
                foreach (ServiceItem serviceItem in availableServiceItems)
                {
                    AvailableServiceItems.Add(new SearchableItem(serviceItem.GetDisplayValue(orgCon.Settings.ServiceItemDisplayFormat), serviceItem.Description, serviceItem)
                    {
                        ShowDescription = orgCon.Employee.CanViewServiceItemDetails && !String.IsNullOrEmpty(serviceItem.Description)
                    });
                }
            }
            else
            {
                foreach (ServiceItem serviceItem in orgCon.AvailableServiceItems)
                {
                    // Blocking is checked only in the clock-in branch; the other branch adds
                    // everything getAllVisibleServiceItems returns.
                    if (IsServiceItemAssignmentBlocking(orgCon, serviceItem, currentJobGuid))
                        continue;
                    AvailableServiceItems.Add(new SearchableItem(serviceItem.GetDisplayValue(orgCon.Settings.ServiceItemDisplayFormat), serviceItem.Description, serviceItem)
                    {
                        ShowDescription = orgCon.Employee.CanViewServiceItemDetails && !String.IsNullOrEmpty(serviceItem.Description)
                    });
                    if (SelectedServiceItem != null)
                    {
                        if (SelectedServiceItem.Guid.Equals(serviceItem.Guid))
                        {
                            SelectedServiceItem = serviceItem;
                            IsCurrentItemStillValid = true;
                        }
                    }
                }
                              
            }
            return IsCurrentItemStillValid;
        }

        static MatchCollection GetDescriptionMatches(string description)
        {
            // Matches three markup forms, case-sensitively: address and url elements whose content
            // holds no "</" and no line break, since the dot skips newlines, and line breaks
            // written as <br>, <br/> or <br /> with any number of spaces and slashes.
            string regex = @"<address>((?!</).)*</address>" + "|" +
                @"<url>((?!</).)*</url>" + "|" +
                @"<br[ ]*[/]*>";

            return Regex.Matches(description, regex);
        }

        /// <summary>
        /// Returns null for null and the input itself when nothing matches. Otherwise text between
        /// matches is kept, address and url tags are stripped to their content and each line break
        /// becomes a space: "See &lt;url&gt;site&lt;/url&gt;&lt;br&gt;end" gives "See site end".
        /// </summary>
        public static string FilterDescription(string description)
        {
            if (description == null)
                return null;

            MatchCollection resultsAndTags = GetDescriptionMatches(description);

            // Wrap results in a label.
            string formattedString = "";
            if(resultsAndTags.Count > 0)
            {
                var lastIndex = 0;
                for (var matchIndex = 0; matchIndex < resultsAndTags.Count; matchIndex++)
                {
                    var index = resultsAndTags[matchIndex].Index;

                    var spanText = description.Substring(lastIndex, index - lastIndex);
                    formattedString += spanText;

                    if(resultsAndTags[matchIndex].Value.ToLower().StartsWith("<address>"))
                    {
                        var startTagLength = "<address>".Length;
                        var endTagLength = "</address>".Length;

                        // The content length is the match length minus both tags: <address> is 9
                        // characters and </address> 10, so a 25-character match leaves 6
                        // characters of content.
                        formattedString += description.Substring(index + startTagLength, resultsAndTags[matchIndex].Length - startTagLength - endTagLength);
                    }
                    else if(resultsAndTags[matchIndex].Value.ToLower().StartsWith("<url>"))
                    {
                        var startTagLength = "<url>".Length;
                        var endTagLength = "</url>".Length;

                        formattedString += description.Substring(index + startTagLength, resultsAndTags[matchIndex].Length - startTagLength - endTagLength);
                    }
                    else if(resultsAndTags[matchIndex].Value.ToLower().StartsWith("<br"))
                    {
                        formattedString += " ";
                    }

                    // Advancing past the whole match makes the next Substring start just after the
                    // closing tag.
                    lastIndex = index + resultsAndTags[matchIndex].Length;
                }

                var lastSpanText = description.Substring(lastIndex);
                formattedString += lastSpanText;

                return formattedString;
            }
            else
            {
                return description;
            }
        }
        
        /// <summary>
        /// Same walk as FilterDescription, but each piece becomes a span of one FormattedString
        /// that the returned label already holds. A match at index 0 first adds an empty span, and
        /// with no matches the whole description becomes a single span.
        /// </summary>
        public static Label FormatDescription(string description)
        {
            MatchCollection resultsAndTags = GetDescriptionMatches(description);

            // Wrap results in a label.
            FormattedString formattedString = new FormattedString();
            Label mylabel = new Label
            {
                FormattedText = formattedString
            };

            if (resultsAndTags.Count > 0)
            {
                var lastIndex = 0;
                for (var matchIndex = 0; matchIndex < resultsAndTags.Count; matchIndex++)
                {
                    var index = resultsAndTags[matchIndex].Index;

                    var spanText = description.Substring(lastIndex, index - lastIndex);
                    formattedString.Spans.Add(new Span() { Text = spanText });

                    if (resultsAndTags[matchIndex].Value.ToLower().StartsWith("<address>"))
                    {
                        var startTagLength = "<address>".Length;
                        var endTagLength = "</address>".Length;

                        var linkText = description.Substring(index + startTagLength, resultsAndTags[matchIndex].Length - startTagLength - endTagLength);
                        //The query is url encoded, so an &, # or + stays part of the address
                        //https: //developers.google.com/maps/documentation/urls/get-started
                        var linkUrl = "https://maps.google.com/?q=" + System.Net.WebUtility.UrlEncode(linkText);
                        // The link shows the raw address text while its Url carries the encoded
                        // map query.
                        formattedString.Spans.Add(new NorriNo.Controls.HyperlinkSpan()
                        {
                            Text = linkText,
                            Url = linkUrl
                        });
                    }
                    else if (resultsAndTags[matchIndex].Value.ToLower().StartsWith("<url>"))
                    {
                        var startTagLength = "<url>".Length;
                        var endTagLength = "</url>".Length;

                        var linkText = description.Substring(index + startTagLength, resultsAndTags[matchIndex].Length - startTagLength - endTagLength);
                        // A url element's content is used unchanged as both the visible text and
                        // the link target.
                        var linkUrl = linkText;
                        formattedString.Spans.Add(new NorriNo.Controls.HyperlinkSpan()
                        {
                            Text = linkText,
                            Url = linkUrl
                        });
                    }
                    else if (resultsAndTags[matchIndex].Value.ToLower().StartsWith("<br"))
                    {
                        // Line breaks become real newlines here, where FilterDescription uses a
                        // space.
                        formattedString.Spans.Add(new Span() { Text = "\n" });
                    }

                    lastIndex = index + resultsAndTags[matchIndex].Length;
                }

                var lastSpanText = description.Substring(lastIndex);
                formattedString.Spans.Add(new Span() { Text = lastSpanText });
            }
            else
            {
                formattedString.Spans.Add(new Span() { Text = description });
            }

            return mylabel;
        }

        /// <summary>
        /// Requests only when the current status is not Granted. Any other final status, such as
        /// Denied, is logged with the permission type name and returns false.
        /// </summary>
        public static async Task<bool> ConfirmPermissions<T>(T permission) where T : Permissions.BasePermission 
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }

            if (status == PermissionStatus.Granted)
            {
                return true;
            }

            Toolkit.Logger.LogInfo($"ConfirmPermission {permission.GetType().Name} permission denied. status={status}");

            return false;
        }

        public static async Task<bool> CheckCameraPermission(bool needsMediaStoragePictures)
        {
            bool ret = await ConfirmPermissions<Permissions.Camera>(new Permissions.Camera());

            // The media read check runs only on Android, only when asked for, and only after the
            // camera permission was granted; its result replaces the camera result.
            if (ret && needsMediaStoragePictures && Device.RuntimePlatform == Device.Android)
            {
                ret = await AppGlobals.Instance.vCDependencyService.ConfirmReadMediaPermissionsForCamera();
            }
            return ret;
        }
    }
}
