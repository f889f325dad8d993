/*
 * Pulls company services, incomplete jobs, time clock users and employment details from the cloud
 * service resolved through Core.IoC, and writes each response locally through SaveFromCloud. Paged
 * data is fetched from page 0 upward, and each page is saved before the next is requested, until a
 * response sets LastPage. The job sync shares state through Settings.SuccessfulSync: every page
 * request sends it as LastSync, and it is set to the current UTC time only after the last page is
 * saved. The public methods catch all exceptions and return normally.
 */
namespace GalroVex.CloudServices
{
    using System;
    using System.Threading.Tasks;

    public class SyncService
    {
        public SyncService()
        {
        }

        public static async Task SyncCompanyServices(int companyID)
        {
            try
            {
                var cloudService = Core.IoC.Resolve<GalroVex.Cloud.IGalroVexCloud>();

                GalroVex.Cloud.Response.CompanyServicesResponse serviceResult = await cloudService.GetCompanyServices(companyID);

                await GalroVex.CloudDbMap.SaveFromCloud.CompanyServices(serviceResult, companyID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Begins the sync process - downloads the first page of incomplete jobs and then processes the rest, optionally in the background.
        /// </summary>
        public static async Task SyncIncompleteJobs(int companyID, int userID, bool background = false)
        {
            try
            {
                // Page 0 is fetched and saved here, so the loop for the remaining pages starts at
                // page 1.
                GalroVex.Cloud.Response.IncompleteJobsResponse firstResult = await SyncPageOfJobs(companyID, userID, 0);

                // When there is only one page the run is already complete, so the sync time is
                // stamped at once.
                if (firstResult.LastPage)
                {
                    GalroVex.Core.Settings.SuccessfulSync = System.DateTime.UtcNow;
                }
                else
                {
                    // In background mode the method returns after page 0, and the remaining pages
                    // run on an unawaited task outside this try block.
                    if (background)
                        Task.Run(async () => await SyncRemainingJobs(companyID, userID));
                    else
                        await SyncRemainingJobs(companyID, userID);
                }
            }
            catch { }
        }

        private static async Task<GalroVex.Cloud.Response.IncompleteJobsResponse> SyncPageOfJobs(int companyID, int userID, int page)
        {
            var cloudService = Core.IoC.Resolve<GalroVex.Cloud.IGalroVexCloud>();

            //grab the last successful sync time
            var lastSync = GalroVex.Core.Settings.SuccessfulSync;

            // The request's company comes from Settings.CurrentCompany, while the companyID
            // argument is only passed on to the save step.
            var request = new GalroVex.Cloud.Request.IncompleteJobsRequest { AssigneeID = userID, CompanyID = GalroVex.Core.Settings.CurrentCompany, LastSync = lastSync };
            GalroVex.Cloud.Response.IncompleteJobsResponse result = await cloudService.GetIncompleteJobs(request, page);
            await GalroVex.CloudDbMap.SaveFromCloud.IncompleteJobs(result, companyID, userID);

            return result;
        }

        private static async Task SyncRemainingJobs(int companyID, int userID)
        {
            for (int i = 1; ; i++)
            {
                var result = await SyncPageOfJobs(companyID, userID, i);
                if (result.LastPage)
                    break;
            }
            // This is reached only after a LastPage response arrives, so if any page throws, the
            // stamp is skipped; every page of one run therefore sends the same earlier LastSync.
            GalroVex.Core.Settings.SuccessfulSync = System.DateTime.UtcNow;
        }

        public static async Task SyncTimeClockUsers(int userID)
        {
            try
            {
                var cloudService = Core.IoC.Resolve<GalroVex.Cloud.IGalroVexCloud>();

                //sync users - pages returned 
                for (int i = 0; ; i++)
                {
                    var response = await cloudService.GetTimeClockUsers(userID, i);
                    await GalroVex.CloudDbMap.SaveFromCloud.TimeClockUsers(response);
                    if (response.LastPage)
                        break;
                }
            }
            catch
            {
            }
        }

        public static async Task SyncUserPermissions(int userID)
        {
            try
            {
                var cloudService = Core.IoC.Resolve<GalroVex.Cloud.IGalroVexCloud>();

                //sync employment details - pages returned 
                for (int i = 0; ; i++)
                {
                    var response = await cloudService.GetUserEmploymentDetails(userID, i);
                    await GalroVex.CloudDbMap.SaveFromCloud.EmploymentDetails(response.EmploymentDetails, userID);
                    if (response.LastPage)
                        break;
                }
            }
            catch
            {
            }
        }

    }
}
