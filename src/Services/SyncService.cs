/*
 * Keeps the device's local database and the remote timesheet service in step, as an Android
 * service that in-process clients reach through its binder. A sync first checks whether the device
 * user has been locked out and imports ships, engines and clients. It then pushes every locally
 * changed timesheet, entry, service report, picture and material, in that order, and finally
 * rebuilds the local project tree from the server's copy, marked as synced. The push order matters
 * because later kinds look up their parent's server Id in rows the earlier steps have just
 * updated. The provider fields and the static rerun interval are shared by all calls on one
 * service instance, and most failures are logged and caught per item so the remaining items still
 * go through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using ServiceTimesheet.App.Native.Activities;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Models.REST;
using ServiceTimesheet.App.Native.Providers;

namespace ServiceTimesheet.App.Native.Services
{
    /// <summary>
    /// Because the service is exported with this permission, outside callers can start or bind it
    /// only if they hold the job-binding permission.
    /// </summary>
    [Service(Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class SyncService : Service
    {
        /// <summary>
        /// Interval in milliseconds: 120000 ms is 2 minutes. It only feeds the time printed in the
        /// schedule log lines. It is public, static and writable, so a change affects every
        /// instance.
        /// </summary>
        public static long rerunTime = 120000;  //Set 2 minutes

        /// <summary>
        /// Holds the binder made by the most recent OnBind call.
        /// </summary>
        private SyncServiceBinder binder;
        /// <summary>
        /// Shared client store, used by syncProjects when pulled projects bring their clients and
        /// by CreateNewProjects.
        /// </summary>
        private ClientProvider cp = new ClientProvider();
        /// <summary>
        /// Shared timesheet store that PushLocallyTimeSheets reads to list the local timesheets.
        /// </summary>
        private TimeSheetProvider tp = new TimeSheetProvider();

        /// <summary>
        /// Logs the time one rerun interval from now (10:00 UTC plus 120000 ms prints 10:02) but
        /// starts no sync itself. Sticky asks Android to recreate the service if the system kills
        /// it.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Log.Debug("SyncService", "SyncService started");
            var time = DateTime.UtcNow;
            time = time.AddMilliseconds(rerunTime);

            Debug.Write(time.ToShortTimeString() + " Sync Scheduled", "SyncService");
            return StartCommandResult.Sticky;
        }
        /// <summary>
        /// Runs synchronously despite its name. Returns either Sync's status message or a refusal
        /// string when an editing screen is open.
        /// </summary>
        public String SyncAsync()
        {
            try
            {
                var time = DateTime.UtcNow;
                time = time.AddMilliseconds(rerunTime);

                Debug.Write(time.ToShortTimeString() + " Sync Rescheduled", "SyncService");
                // The user record is read without a flag that other callers pass as true; the same
                // false flag is used when the lockout check updates the user.
                var up = new UserProvider(false);
                var u = up.Get();

                // The reminder fires only for a stored user whose LoggedIn is more than two days
                // old. Writing the current time back suppresses it for another two days. For
                // example, LoggedIn Monday 09:00 triggers a reminder on any run after Wednesday
                // 09:00, then resets.
                if (u != null && u.LoggedIn < DateTime.UtcNow.AddDays(-2))
                {
                    SendNotification("Please don't forget me.", "Do you have any new timesheets to fill out?");
                    u.LoggedIn = DateTime.UtcNow;
                    up.update(u);
                }
                // Sync is skipped while any of these five screens reports itself active, because
                // the pull step clears and recreates the project data those screens work on.
                if (!TimesheetActivity.active && !TimeSheetEntryActivity.active && !TimeSheetPictureActivity.active && !ServicereportActivity.active && !MaterialActivity.active)
                {
                   return Sync();
                }
                else
                {
                    Debug.Write("Unable to sync due to active screens", "Sync()");
                    return "Unable to update due to active screens";                    
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        /// <summary>
        /// Returns a status string. onComplete receives only the project statistics and is called
        /// only when the connectivity check passes, never on the no-connection path.
        /// </summary>
        public String Sync(Action<SyncStats> onComplete = null)
        {
            string message = string.Empty;

            Stopwatch s = new Stopwatch();
            s.Start();
            Debug.Write(DateTime.UtcNow.ToShortTimeString() + " Sync Called", "SyncService");
            // If the base URL can't be reached, nothing local is touched and the failure string is
            // returned.
            if (Reachability.CheckInternet(SettingsProvider.Urls.BaseUrl))
            {
                Dictionary<string, SyncStats> stats = new Dictionary<string, SyncStats>();
                var sb = new StringBuilder();
                Log.Debug("SyncService", "Connection active");
                // The lockout check and the catalog import each have their own try. A failure in
                // either appends its message to the result string and the sync still goes on to
                // the project step.
                try
                {
                    UpdateDeviceUser();
                }
                catch (Exception e)
                {
                    message += " (With exception: " + e.Message + ")";
                    Debug.Write("Exception: " + e.Message, "SyncService - Sync(Action<SyncStats> onComplete = null) UserLockout");
                }
                try
                {
                ImportShipsAndEngines();
                }
                catch (Exception e)
                {
                    message += " (With exception: " + e.Message + ")";
                    Debug.Write("Exception: " + e.Message, "SyncService - Sync(Action<SyncStats> onComplete = null) ImportShipsAndEngines");
                }
                // syncProjects catches its own exceptions and reports them through Errors, so this
                // call doesn't throw.
                var proStats = syncProjects();
                stats.Add("Project", proStats);
                // Project errors are written to the data log and also shown as a notification with
                // a toast.
                if (proStats.Errors.Count > 0)
                {
                    DataConnection.Log(string.Join("\r\n", proStats.Errors.ToArray()));
                    SendNotification("Errors", string.Join("\r\n", proStats.Errors.ToArray()), true);
                }

                Debug.Write("Calling OnComplete", "SyncService");
                if (onComplete != null)
                {
                    onComplete(proStats);
                }
                s.Stop();
                // Prints whole minutes, then seconds and hundredths. For example, 75.5 s elapsed
                // gives Floor(1.258) = 1 and "15.50", so the line reads "1:15.50".
                Debug.Write("Time Taken: " + string.Format("{0}:{1}", Math.Floor(s.Elapsed.TotalMinutes), s.Elapsed.ToString(@"ss\.ff")), "SyncService");
                Debug.Write("Done", "SyncService");
                return "Update completed" + message;
            }
            else
            {
                Debug.Write("No Connection, pausing", "SyncService");
                s.Stop();
                Debug.Write("Time Taken: " + string.Format("{0}:{1}", Math.Floor(s.Elapsed.TotalMinutes), s.Elapsed.ToString(@"ss\.ff")), "SyncService");
                return "Update failed: No internet connection";
            }
        }

        /// <summary>
        /// Asks the server which account belongs to this device id. The result callback locks the
        /// local application user when the server reports the account locked or names a different
        /// user. Nothing here ever unlocks the user, and errors passed to the error callback are
        /// only logged.
        /// </summary>
        private static void UpdateDeviceUser()
        {
            var api = new JsonService();
            api.Get<DeviceLoginGetResult>(
                SettingsProvider.Urls.LoginUrl + "?DeviceId=" + SettingsProvider.ApplicationUser.DeviceId,
                result =>
                {
                    var userProvider = new UserProvider(false);

                    if (result.Locked || result.User != SettingsProvider.ApplicationUser.UserName)
                    {
                        // Dumps every public property of the server reply to the debug log before
                        // locking, to show why the lock happened.
                        foreach (var property in result.GetType().GetProperties())
                        {
                            Debug.Write( string.Format("{0}:[{1}]", property.Name, property.GetValue(result)), "Sync()");
                        }
                        SettingsProvider.ApplicationUser.Locked = true;
                        Debug.Write("Locking user From Sync", "Sync()");
                        userProvider.update(SettingsProvider.ApplicationUser);
                    }
                }, 
                error => Debug.Write("Remote Exception: " + error.Message, "SyncService - Sync(Action<SyncStats> onComplete = null) UserLockout"));

        }

        /// <summary>
        /// Pushes local changes first, then pulls. An exception anywhere in the pull ends the
        /// method with its message in Errors. Rows already written before the exception stay in the
        /// local store.
        /// </summary>
        private SyncStats syncProjects()
        {
            SyncStats Stats = new SyncStats();
            Stats.Errors = new List<string>();
            try
            {
                var provider = new ProjectProvider();
                var tsProvider = new TimeSheetProvider();
                var srProvider = new ServiceReportProvider();
                var exceptions = 0;

                // Timesheets go first so that entries and service reports whose server TimesheetId
                // is still 0 can find it through their local timesheet. Service reports go before
                // pictures and materials: the pictures they reassign are marked changed and posted
                // in this same run, and materials can find their report's new server Id. Each call
                // returns the items it synced.
                exceptions += PushLocallyTimeSheets(tsProvider).Count;
                exceptions += PushLocallyChangedTimeSheetEntries(tsProvider).Count;
                exceptions += PushLocallyChangedServiceReports(srProvider).Count;
                exceptions += PushLocallyChangePictures(tsProvider).Count;
                exceptions += PushLocallyChangedMaterials(srProvider).Count;


                string errorMessage;
                // A null result means the fetch failed. The local data is then left as it is, and
                // errorMessage is not added to the statistics.
                var externalProjects = RestProvider.GetProjects(out errorMessage);

                if (externalProjects!=null)
                {
                    // Reached only after a non-null fetch, so a failed download never calls
                    // ClearDB.
                    provider.ClearDB();

                    foreach (var project in externalProjects)
                    {
                        // The client is created when no local client has this ClientId and updated
                        // otherwise, both marked Synced.
                        if (cp.Get(project.ClientId, false)==null)
                        {
                            cp.Create(project.Client, LocalModelState.Synced);
                        }
                        else
                        {
                            cp.Update(project.Client, LocalModelState.Synced);
                        }
                        provider.Create(project, LocalModelState.Synced);
                        foreach (var t in project.Timesheets)
                        {
                            tsProvider.Create(t, LocalModelState.Synced, true);
                        }
                        foreach (var s in project.ServiceReports)
                        {
                            int newId;
                            srProvider.Create(s, out newId,LocalModelState.Synced);
                            foreach (var m in s.Materials)
                            {
                                srProvider.Create(m, LocalModelState.Synced);
                            }

                            foreach (var timesheetPicture in s.TimesheetPicture)
                            {
                                // Each picture is downloaded with its own request. A download that
                                // throws stops the pull for every project still to come.
                                var pic = RestProvider.DownloadTimesheetPicture(timesheetPicture);
                                tsProvider.Create(pic, LocalModelState.Synced);
                            }
                        }
                    }
                }
                
            return Stats;
            }
            catch (Exception e)
            {
                Stats.Errors.Add(e.Message);
                Debug.Write(e.Message, "SyncService - syncProjects(List<Project> externalProjects) 266");
                return Stats;
            }
        }

        /// <summary>
        /// Merges by Id, keeping the first one seen. External projects come first and are marked
        /// Synced; a local project is added only when its Id isn't present yet. For example,
        /// external {1,2} and local {2,3} give 1 and 2 from external and 3 from local. The
        /// CurrentState of the passed objects is changed in place, and duplicate Ids within one
        /// list also collapse.
        /// </summary>
        private static List<Models.Project> CombineAllProjects(List<Project> external, List<Project> local)
        {
            List<Project> combinedProjects = new List<Project>();

            foreach (var item in external)
            {
                var project = item;
                var n = combinedProjects.FirstOrDefault(m=>m.Id==project.Id);
                if (n==null)
                {
                    project.CurrentState = LocalModelState.Synced;
                    combinedProjects.Add(project);
                }
            }

            foreach (var item in local)
            {
                var project = item;
                var n = combinedProjects.FirstOrDefault(m => m.Id == project.Id);
                if (n== null)
                {
                    combinedProjects.Add(project);
                }
            }

            return combinedProjects;
        }

        /// <summary>
        /// External timesheets take precedence. Every local timesheet is marked Synced, including
        /// ones later dropped as duplicates. Each lookup scans the result list, so the cost grows
        /// with the product of the list sizes.
        /// </summary>
        private static List<Models.Timesheet> CombineAllTimesheets(List<Project> external, List<Project> local)
        {
            List<Timesheet> allTimesheets = new List<Timesheet>();

            foreach (var p in external)
            {
                foreach (var ts in p.Timesheets)
                {
                    var n = allTimesheets.FirstOrDefault(m => m.Id == ts.Id);
                    if (n==null) allTimesheets.Add(ts);
                }
            }
            
            foreach (var p in local)
            {
                foreach (var ts in p.Timesheets)
                {
                    ts.CurrentState = LocalModelState.Synced;
                    var n = allTimesheets.FirstOrDefault(m => m.Id == ts.Id);
                    if (n == null) allTimesheets.Add(ts);
                }
            }
            return allTimesheets;
        }

        /// <summary>
        /// Local reports take precedence here. An incoming report matches a kept one when their Ids
        /// are equal, or when its LocalId is nonzero and equal. For example, local {Id 0, LocalId
        /// 5} plus external {Id 7, LocalId 5} keeps only the local one. Two reports with the same
        /// Id, including 0, always count as one whatever their LocalIds.
        /// </summary>
        private static List<Models.ServiceReport> CombineAllServiceReports(List<Project> external, List<Project> local)
        {
            List<ServiceReport> allServiceReports = new List<ServiceReport>();

            foreach (var p in local)
            {
                foreach (var sr in p.ServiceReports)
                {
                    var n = allServiceReports.FirstOrDefault(m => m.Id == sr.Id || (sr.LocalId!=0 && m.LocalId==sr.LocalId));
                    if (n == null)
                    {
                        allServiceReports.Add(sr);
                    }
                }
            }

            foreach (var p in external)
            {
                foreach (var sr in p.ServiceReports)
                {
                    // Set on every external report before the duplicate check, so dropped ones are
                    // changed too.
                    sr.CurrentState = LocalModelState.Synced;
                    var n = allServiceReports.FirstOrDefault(m => m.Id == sr.Id || (sr.LocalId != 0 && m.LocalId == sr.LocalId));
                    if (n == null)
                    {
                        allServiceReports.Add(sr);
                    }
                }
            }
            return allServiceReports;
        }

        /// <summary>
        /// Local entries take precedence, and an external entry is added only for an unseen Id.
        /// </summary>
        private static List<Models.TimesheetEntry> CombineAllTimeSheetEntries(List<Project> external, List<Project> local)
        {
            List<TimesheetEntry> allEntries = new List<TimesheetEntry>();

            foreach (var p in local)
            {
                foreach (var ts in p.Timesheets)
                {
                    foreach (var tse in ts.Entries)
                    {
                        var n = allEntries.FirstOrDefault(m => m.Id == tse.Id);
                        if (n == null)
                        {
                            allEntries.Add(tse);
                        }
                    }
                }
            }
            
            foreach (var p in external)
            {
                foreach (var ts in p.Timesheets)
                {
                    foreach (var tse in ts.Entries)
                    {
                        // The state set here is on the owning timesheet, once per entry, not on
                        // the entry itself.
                        ts.CurrentState = LocalModelState.Synced;
                        var n = allEntries.FirstOrDefault(m => m.Id == tse.Id);
                        if (n == null)
                        {
                            allEntries.Add(tse);
                        }
                    }
                }
            }
            return allEntries;

        }

        /// <summary>
        /// Local pictures take precedence. Every external picture is marked Synced before the
        /// check, and added only when its Id is new.
        /// </summary>
        private static List<Models.TimesheetPicture> CombineAllTimesheetPictures(List<Project> external, List<Project> local)
        {
            List<TimesheetPicture> allPictures = new List<TimesheetPicture>();
            foreach (var p in local)
            {
                foreach (var ts in p.Timesheets)
                {
                    foreach (var tsp in ts.Pictures)
                    {
                        var n = allPictures.FirstOrDefault(m => m.Id == tsp.Id);
                        if (n == null)
                        {
                            allPictures.Add(tsp);
                        }
                    }
                }
            }
            
            foreach (var p in external)
            {
                foreach (var ts in p.Timesheets)
                {
                    foreach (var tsp in ts.Pictures)
                    {
                        tsp.CurrentState = LocalModelState.Synced;
                        var n = allPictures.FirstOrDefault(m => m.Id == tsp.Id);
                        if (n == null)
                        {
                            allPictures.Add(tsp);
                        }
                    }
                }
            }
            return allPictures;
        }

        /// <summary>
        /// Local materials take precedence. An external material is marked Synced only when it is
        /// actually added.
        /// </summary>
        private static List<Materials> CombineAllMaterials(List<Project> external, List<Project> local)
        {
            List<Materials> allMaterials = new List<Materials>();
            foreach (var p in local)
            {
                foreach (var sr in p.ServiceReports)
                {
                    foreach (var mat in sr.Materials)
                    {
                        var n = allMaterials.FirstOrDefault(m => m.Id == mat.Id);
                        if (n == null)
                        {
                            allMaterials.Add(mat);
                        }
                    }
                }
            }

            foreach (var p in external)
            {
                foreach (var sr in p.ServiceReports)
                {
                    foreach (var mat in sr.Materials)
                    {
                        var n = allMaterials.FirstOrDefault(m => m.Id == mat.Id);
                        if (n == null)
                        {
                            mat.CurrentState = LocalModelState.Synced;
                            allMaterials.Add(mat);
                        }
                    }
                }
            }
            return allMaterials;

        }

        /// <summary>
        /// For each server project, copies its fields onto the local project with the same Id and
        /// saves it as Synced, then pulls its new timesheets and service reports. If no local
        /// project has that Id, FirstOrDefault gives null and the first assignment throws. The
        /// catch logs it and the loop moves on to the next project.
        /// </summary>
        private static void UpdateExistingProjects(ProjectProvider provider, TimeSheetProvider tsProvider, List<Project> localProjects, List<Project> existingProjects)
        {
            foreach (var project in existingProjects)
            {
                try
                {
                    var localProject = localProjects.FirstOrDefault(m => m.Id == project.Id);
                    localProject.ClientId = project.ClientId;
                    localProject.CreateDate = project.CreateDate;
                    localProject.CreatedBy = project.CreatedBy;
                    localProject.IndActive = project.IndActive;

                    localProject.ModifiedBy = project.ModifiedBy;
                    localProject.ModifyDate = project.ModifyDate;
                    localProject.Name = project.Name;
                    provider.Update(localProject, LocalModelState.Synced);
                    AddNewExternalTimesheets(tsProvider, project);
                    AddNewExternalServiceReports(tsProvider, project);
                }
                catch (Exception e)
                {
                    Debug.Write(e.Message, "SyncService - syncProjects provider.Update(p) L537");
                }

            }
        }

        /// <summary>
        /// A server report whose Id isn't stored locally is created as Synced. It is added to
        /// localSRs only when Create succeeds, so a repeat of the same Id later in the project
        /// takes the existing-report branch. Its materials are stored as LocalyChanged, which lets
        /// the materials push post them on a later run. For known reports, only materials that
        /// Exists reports as absent are created.
        /// </summary>
        private static void AddNewExternalServiceReports(TimeSheetProvider tsProvider, Project project)
        {
            ServiceReportProvider srProvider = new ServiceReportProvider();
            var localSRs = srProvider.GetForProject(project.Id);
            foreach (var extSR in project.ServiceReports)
            {
                var localSR = localSRs.FirstOrDefault(m => m.Id == extSR.Id);
                if (localSR == null)
                {
                    int newId;
                    if(srProvider.Create(extSR, out newId, LocalModelState.Synced)) localSRs.Add(extSR);
                    foreach (var m in extSR.Materials)
                    {
                        srProvider.Create(m, LocalModelState.LocalyChanged);
                    }
                }
                else
                {
                    foreach (var m in extSR.Materials)
                    {
                        if (!srProvider.Exists(m))
                        {
                            srProvider.Create(m, LocalModelState.LocalyChanged);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists timesheets through the tp field but writes through the passed provider. Each
        /// non-synced timesheet is posted. On success, the server copy keeps the device's LocalId,
        /// Entries and Pictures and is saved as Synced. A null reply or an exception leaves the
        /// local row as it was, so it is tried again next run.
        /// </summary>
        private List<Timesheet> PushLocallyTimeSheets(TimeSheetProvider tsProvider)
        {
            List<Models.Timesheet> localTimeSheets = tp.Get();
            List<Timesheet> synced = new List<Timesheet>();
            foreach (var timesheet in localTimeSheets)
            {
                if (timesheet.CurrentState != LocalModelState.Synced)
                {
                    try
                    {
                        // Submit only adds this log line here; the timesheet is posted the same
                        // way either way.
                        if (timesheet.Submit)
                        {
                            Debug.Write(String.Format("Sumbit For Approval with CC:{0}", timesheet.CCAdress), "PushLocallyTimeSheets(TimeSheetProvider tsProvider)");
                        }
                        var syncedTimeSheet = RestProvider.Post(timesheet);
                    
                        if (syncedTimeSheet != null)
                        {
                            syncedTimeSheet.LocalId = timesheet.LocalId;
                            syncedTimeSheet.Entries = timesheet.Entries;
                            syncedTimeSheet.Pictures = timesheet.Pictures;
                            tsProvider.Update(syncedTimeSheet, LocalModelState.Synced, true);
                            synced.Add(syncedTimeSheet);
                            // Entries that don't yet point at both the server Id and the LocalId
                            // of the posted timesheet are repointed and marked LocalyChanged. The
                            // entries push that syncProjects runs next then sends them with the
                            // right parent.
                            foreach (var tse in timesheet.Entries)
                            {
                                if (tse.TimesheetId != syncedTimeSheet.Id || tse.LocalTimesheetId != syncedTimeSheet.LocalId)
                                {
                                    tse.TimesheetId = syncedTimeSheet.Id;
                                    tse.LocalTimesheetId = syncedTimeSheet.LocalId;
                                    tsProvider.Update(tse, LocalModelState.LocalyChanged);
                                }

                            }
                        }
                        else
                        {
                            Debug.Write("RestProvider Post Failed", "SyncService - PushLocallyTimeSheets 279");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e.Message, "SyncService - PushLocallyTimeSheets 285");
                    }
                }
            }
            return synced;
        }

        /// <summary>
        /// Pictures marked LocalyDeleted are deleted on the server first and only then locally. If
        /// the remote delete throws, the local row stays and the delete is retried next sync. Other
        /// changed pictures are posted, and the server copy keeps the device's LocalId,
        /// LocalTimesheetId and file path.
        /// </summary>
        private static List<TimesheetPicture> PushLocallyChangePictures(TimeSheetProvider tsProvider)
        {
            List<TimesheetPicture> localChanges = tsProvider.GetPictures();
            List<TimesheetPicture> synced = new List<TimesheetPicture>();
            foreach (var pic in localChanges)
            {
                if (pic.CurrentState != LocalModelState.Synced)
                {
                    try
                    {
                        if (pic.CurrentState == LocalModelState.LocalyDeleted)
                        {
                            RestProvider.DeletePicture(pic.Id);
                            tsProvider.Delete(pic);
                        }
                        else
                        {
                            var syncedPicture = RestProvider.Post(pic);
                            if (syncedPicture != null)
                            {
                                syncedPicture.LocalId = pic.LocalId;
                                syncedPicture.LocalTimesheetId = pic.LocalTimesheetId;
                                syncedPicture.FileLocalPath = pic.FileLocalPath;
                                tsProvider.Update(syncedPicture, LocalModelState.Synced);
                                synced.Add(syncedPicture);
                            }
                            else
                            {
                                Debug.Write("Unable to update RestPost Failed", "SyncService - PushLocallyChangePictures 340");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e.Message, "SyncService - PushLocallyChangePictures 340");
                    }
                }

            }
            return synced;
        }

        /// <summary>
        /// Resolves each report's parent timesheet before posting. TimesheetId 0 means the parent
        /// is known only by its local id. A nonzero TimesheetId is looked up by server Id to
        /// refresh TimesheetLocalId and ProjectId. A report whose parent can't be found is skipped,
        /// and a null TimesheetId leaves the report's fields as they are.
        /// </summary>
        private static List<ServiceReport> PushLocallyChangedServiceReports(ServiceReportProvider srProvider)
        {
            List<ServiceReport> localChanges = srProvider.Get();
            List<ServiceReport> synced = new List<ServiceReport>();
            TimeSheetProvider tsProvider = new TimeSheetProvider();
            foreach (var sr in localChanges)
            {
                if (sr.TimesheetId == 0) //Localtimesheet not synced
                {
                    var sheet = tsProvider.Get(sr.TimesheetLocalId, true);
                    if (sheet == null)
                    {
                        //Timesheet havent been synced
                        continue;
                    }
                    sr.TimesheetId = sheet.Id;
                    sr.ProjectId = sheet.ProjectId;
                }
                else if (sr.TimesheetId != null)
                {
                    var sheet = tsProvider.Get((int)sr.TimesheetId, false);
                    if (sheet == null)
                    {
                        //Timesheet havent been synced
                        continue;
                    }
                    sr.TimesheetLocalId = sheet.LocalId;
                    sr.ProjectId = sheet.ProjectId;
                }


                // The parent is resolved for synced reports too, but only in memory; only
                // non-synced reports are posted and saved.
                if (sr.CurrentState != LocalModelState.Synced)
                {
                    try
                    {
                            var syncedServiceReport = RestProvider.Post(sr);
                        
                        if (syncedServiceReport != null)
                        {
                            syncedServiceReport.LocalId = sr.LocalId;
                            syncedServiceReport.TimesheetLocalId = sr.TimesheetLocalId;
                            srProvider.Update(syncedServiceReport, LocalModelState.Synced);
                            synced.Add(syncedServiceReport);
                            // Pictures of the report are repointed to its server and local ids and
                            // marked LocalyChanged, so PushLocallyChangePictures, which
                            // syncProjects runs after this, posts them with the new report id.
                            foreach (var pic in sr.TimesheetPicture)
                            {
                                if (pic.ServiceReportId != syncedServiceReport.Id || pic.LocalServiceReportId != syncedServiceReport.LocalId)
                                {
                                    pic.ServiceReportId = syncedServiceReport.Id;
                                    pic.LocalServiceReportId = syncedServiceReport.LocalId;
                                    tsProvider.Update(pic, LocalModelState.LocalyChanged);
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e.Message, "SyncService - syncProjects tsProvider.Update(syncedTimeSheet) 698");

                    }
                }

            }
            return synced;
        }

        /// <summary>
        /// A material whose ServiceReportId is 0 takes it from the report found by
        /// ServiceReportLocalId, and is skipped until that report exists. A null reply from the
        /// post isn't logged; the material stays non-synced and is tried again next run.
        /// </summary>
        private static List<Materials> PushLocallyChangedMaterials(ServiceReportProvider srProvider)
        {
            List<Materials> localChanges = srProvider.GetMaterials();
            List<Materials> synced = new List<Materials>();

            foreach (var mat in localChanges)
            {
                if (mat.ServiceReportId == 0)
                {
                    var sr = srProvider.Get(mat.ServiceReportLocalId, true);
                    if (sr == null)
                    {
                        continue;
                    }
                    mat.ServiceReportId = sr.Id;
                }
                if (mat.CurrentState != LocalModelState.Synced)
                {
                    try
                    {
                        var syncedMaterial = RestProvider.Post(mat);
                        if (syncedMaterial != null)
                        {
                            syncedMaterial.LocalId = mat.LocalId;
                            syncedMaterial.ServiceReportLocalId = mat.ServiceReportLocalId;
                            srProvider.Update(syncedMaterial, LocalModelState.Synced);
                            synced.Add(syncedMaterial);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e.Message, "SyncService - syncProjects tsProvider.Update(materials) 734");
                    }
                }

            }
            return synced;
        }
        
        /// <summary>
        /// Same pattern as materials. An entry with TimesheetId 0 takes the server Id of the
        /// timesheet found by its local id, and is skipped if that timesheet isn't found. Posted
        /// copies keep the device's LocalId and LocalTimesheetId.
        /// </summary>
        private static List<TimesheetEntry> PushLocallyChangedTimeSheetEntries(TimeSheetProvider tsProvider)
        {
            List<TimesheetEntry> localChanges = tsProvider.GetEntries();
            List<TimesheetEntry> synced = new List<TimesheetEntry>();
            foreach (var entry in localChanges)
            {
                if (entry.TimesheetId == 0)
                {
                    var sheet = tsProvider.Get(entry.LocalTimesheetId, true);
                    if (sheet == null)
                    {
                        continue;
                    }

                    entry.TimesheetId = sheet.Id;
                }
                if (entry.CurrentState != LocalModelState.Synced)
                {
                    try
                    {
                        var syncedTimeSheetEntry = RestProvider.Post(entry);
                        if (syncedTimeSheetEntry != null)
                        {
                            syncedTimeSheetEntry.LocalId = entry.LocalId;
                            syncedTimeSheetEntry.LocalTimesheetId = entry.LocalTimesheetId;
                            tsProvider.Update(syncedTimeSheetEntry, LocalModelState.Synced);
                            synced.Add(syncedTimeSheetEntry);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Write(e.Message, "SyncService - syncProjects tsProvider.Update(syncedTimeSheet) 206");

                    }
                }

            }

            return synced;
        }

        /// <summary>
        /// Posts every non-synced picture of one report. ToList takes a snapshot before the loop,
        /// so updates made during it don't change what is being enumerated. Unlike
        /// PushLocallyChangePictures, the server copy is stored as returned, without the device ids
        /// copied onto it.
        /// </summary>
        private static void UploadLocalimages(TimeSheetProvider tsProvider, ServiceReport LocalServiceReport)
        {
            foreach (var p in LocalServiceReport.TimesheetPicture.Where(m=>m.CurrentState != LocalModelState.Synced).ToList())
            {
                try
                {
                    var remote = RestProvider.Post(p);
                    if (remote != null)
                        tsProvider.Update(remote, LocalModelState.Synced);
                }
                catch (Exception e)
                {
                    Debug.Write(e.Message, "SyncService - UploadLocalimages 298");
                }
            }
        }

        /// <summary>
        /// Fetches the project's timesheets from the server and stores, as Synced, those whose Id
        /// isn't found locally, then fetches and stores each one's entries. The error strings are
        /// not checked. A null list from either fetch throws when enumerated, and the exception
        /// reaches the caller's catch.
        /// </summary>
        private static void AddNewExternalTimesheets(TimeSheetProvider tsProvider, Project project)
        {

            string error;
            var timesheetsFromServer = RestProvider.GetTimeSheets(project.Id, out error);

            var allLocalTimeSheets = tsProvider.GetForProject(project.Id);
            var notFoundLocally = timesheetsFromServer.Where(l => !allLocalTimeSheets.Any(m => m.Id == l.Id)).ToList();


            foreach (var timesheet in notFoundLocally)
            {
                tsProvider.Create(timesheet, LocalModelState.Synced, true);
                string timesheetError;
                var remoteEntries = RestProvider.GetTimesheetEntries(timesheet.Id, out timesheetError);
                foreach (var remoteEntry in remoteEntries)
                {
                    tsProvider.Create(remoteEntry, LocalModelState.Synced);
                }
            }
        }

        /// <summary>
        /// Counts into AddedToDevice one for the project, plus, for each timesheet created, one
        /// plus its entries and pictures. For example, a project with 2 timesheets, each with 3
        /// entries and 1 picture, adds 1 + 2 × (1 + 3 + 1) = 11. The client is created only when
        /// ClientId is nonzero. An exception ends work on that project only; it is recorded and the
        /// loop continues.
        /// </summary>
        private void CreateNewProjects(SyncStats stats, ProjectProvider provider, List<Project> newProjectsToDevice)
        {
            foreach (var p in newProjectsToDevice)
            {
                try
                {
                    if (provider.Create(p, LocalModelState.Synced))
                    {
                        stats.AddedToDevice++;
                        if (p.ClientId != 0)
                        {
                            cp.Create(p.Client, LocalModelState.Synced);
                        }
                        var tsprovider = new TimeSheetProvider();
                        if (p.Timesheets != null)
                        {
                            foreach (var tsheet in p.Timesheets)
                            {
                                // Create returns a count here, and a value above zero is treated
                                // as success.
                                if (tsheet != null && tsprovider.Create(tsheet, LocalModelState.Synced, true) > 0)
                                {
                                    stats.AddedToDevice++;
                                    if (tsheet.Entries != null)
                                        stats.AddedToDevice += tsheet.Entries.Count;
                                    
                                    if (tsheet.Pictures != null)
                                        stats.AddedToDevice += tsheet.Pictures.Count;
                                }
                                else
                                {
                                    Debug.Write("Could not create timesheet on device: " + tsheet.Id, "SyncService - syncProjects(List<Project> externalProjects) 299");
                                    stats.AddError("Could not create timesheet on device: " + tsheet.Id);
                                }

                            }
                        }
                    }
                    else
                    {
                        Debug.Write("Could not Create Project: " + p.Name, "SyncService - syncProjects(List<Project> externalProjects) 307");
                        stats.AddError("Could not Create Project: " + p.Name);
                    }
                }
                catch (Exception e)
                {
                    Debug.Write(e.Message, "SyncService - syncProjects(List<Project> externalProjects) 313");
                    stats.AddError(e.Message);
                }
            }
        }
        /// <summary>
        /// Ship rows are read and their statements collected in the ships callback. The engines
        /// callback reopens the same connection, adds the engine statements and runs the whole
        /// batch, so ship changes are written only when the engines callback runs, and in the same
        /// transaction as the engines. Clients are imported separately after GetAllShips returns; a
        /// client failure is caught by the outer catch.
        /// </summary>
        public void ImportShipsAndEngines()
        {
            try
            {
                RestProvider.GetAllShips(allExternalShips =>
                {
                    DataConnection dc = new DataConnection(false);
                    try
                    {
                        // Both builders are captured by the engines callback, so ship and engine
                        // statements gather into one insert list and one update list.
                        var allinserts = new StringBuilder();
                        var allupdates = new StringBuilder();

                        dc.openConnection();
                        List<Ship> localShips = new List<Ship>();
                        using (var cmd = dc.Connection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT * FROM [Ship];";

                            using (var r = cmd.ExecuteReader())
                            while (r.Read())
                            {

                                localShips.Add(new Ship().ParseFromReader(r) as Ship);
                            }
                        }
                        // Closed until the engines arrive, which may be never.
                        dc.closeConnection();
                        // A ship whose Id already exists locally gets an update statement, and any
                        // other ship an insert. For example, local {1,2} and server {2,3} give an
                        // update for 2 and an insert for 3.
                        foreach (var ship in allExternalShips)
                        {
                            if (localShips.Any(s => s.Id == ship.Id))
                            {
                                allupdates.AppendLine(ship.ParseToUpdateCommand());
                            }
                            else
                            {
                                allinserts.AppendLine(ship.ParseToInsertCommand());
                            }
                        }

                        RestProvider.GetAllEngines(allengines =>
                        {
                            try
                            {
                                dc.openConnection();
                                List<Engine> localEngines = new List<Engine>();
                                using (var cmd = dc.Connection.CreateCommand())
                                {
                                    cmd.CommandText = "SELECT * FROM [Engine];";

                                    using (var r = cmd.ExecuteReader())
                                    while (r.Read())
                                    {

                                        localEngines.Add(new Engine().ParseFromReader(r) as Engine);
                                    }
                                }
                                foreach (var engine in allengines)
                                {
                                    // Engines follow the same rule: an existing Id gives an
                                    // update, a new one an insert.
                                    if (localEngines.Any(e => e.Id == engine.Id))
                                    {
                                        allupdates.AppendLine(engine.ParseToUpdateCommand());
                                    }
                                    else
                                    {
                                        allinserts.AppendLine(engine.ParseToInsertCommand());
                                    }
                                }

                                using (var command = dc.Connection.CreateCommand())
                                {
                                    // All inserts, then all updates, run as one command wrapped in
                                    // BEGIN TRANSACTION and COMMIT. A failure lands in the catch
                                    // below, which closes the connection.
                                    command.CommandText = "BEGIN TRANSACTION;" + allinserts.ToString() + allupdates.ToString() + "COMMIT;";
                                    var count = command.ExecuteNonQuery();
                                    Debug.Write("Affected rows:" + count, "SyncService - ImportShipsAndEngines()");
                                }
                                Debug.Write("Done ImportShipsAndEngines", "SyncService - ImportShipsAndEngines()");
                                dc.closeConnection();
                            }
                            catch (Exception e)
                            {
                                dc.closeConnection();
                                Debug.Write("Exception:" + e.Message, "SyncService - ImportShipsAndEngines() allengines callback");
                            }
                        }
                        );
                    }
                    catch (Exception e)
                    {
                        dc.closeConnection();
                        Debug.Write("Exception:" + e.Message, "SyncService - ImportShipsAndEngines() allships callback");
                    }

                }
                );

                var AllExternalClients = RestProvider.GetAllClients();
                ClientProvider provider = new ClientProvider();

                foreach (var c in AllExternalClients)
                {
                    if (provider.Exists(c))
                    {
                        provider.Update(c, LocalModelState.Synced);
                    }
                    else
                    {
                        provider.Create(c, LocalModelState.Synced);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Write("Exception:" + e.Message, "SyncService - ImportShipsAndEngines()");
            }


        }

        /// <summary>
        /// Always uses notification id 0, so each new notification replaces the previous one.
        /// Tapping it opens MainActivity. The optional toast is posted through a Handler created on
        /// the calling thread, which must have a looper. Any exception is logged and swallowed.
        /// </summary>
        public void SendNotification(string Title, string Message, bool sendToast=false)
        {
            try
            {

                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                var intent = new Intent(this, typeof(MainActivity));
                var pendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);

                var builder = new Notification.Builder(Application.ApplicationContext).SetContentIntent(pendingIntent).SetSmallIcon(Resource.Drawable.temp3640).SetContentText(Message).SetContentTitle(Title);
                var notification = builder.Build();
                notificationManager.Notify(0, notification);
                if (sendToast)
                {
                    Handler handler = new Handler();
                    handler.Post(() => { Android.Widget.Toast.MakeText(this, Message, Android.Widget.ToastLength.Long).Show(); });
                }
            }
            catch (Exception e)
            {
                Debug.Write("Exception: " + e.Message, "SyncService - SendNotification()");
            }

        }

        /// <summary>
        /// Creates a fresh binder on every bind and keeps the latest one in the field.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            binder = new SyncServiceBinder(this);
            return binder;
        }

        /// <summary>
        /// Gives in-process clients a direct reference to the running service, so they can call
        /// Sync or SyncAsync on it.
        /// </summary>
        public class SyncServiceBinder : Binder
        {
            SyncService service;

            public SyncServiceBinder(SyncService service)
            {
                this.service = service;
            }

            public SyncService GetSyncService()
            {
                return service;
            }
        }

    }
}
