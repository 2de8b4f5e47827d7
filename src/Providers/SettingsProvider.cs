/*
 * Keeps the signed-in user in a static cache loaded from local storage, and builds every server
 * address from one base URL. ApplicationUser loads the user on first use, stamps its LoggedIn time
 * and saves it; updateUser reloads the cache without stamping. BaseUrl is worked out on each
 * access, so changes to the environment variable or to DebugMode affect every address built
 * afterwards.
 */
namespace ServiceTimesheet.App.Native.Providers
{
    using Models;
    using ServiceTimesheet.App.Native.Services;
    using System;

    /// <summary>
    /// Application settings
    /// </summary>
    public class SettingsProvider
    {
        /// <summary>
        /// Null until the first load, and shared by all callers because it is static.
        /// </summary>
        private static User loggedInUser = null;

        /// <summary>
        /// Replaces the cache with whatever UserProvider.Get returns, null included, and leaves
        /// LoggedIn untouched.
        /// </summary>
        public static void updateUser()
        {
            UserProvider userProvider = new UserProvider();
            loggedInUser = userProvider.Get();
        }

        /// <summary>
        /// Current user
        /// </summary>
        public static User ApplicationUser
        {
            get
            {
                // Loading and stamping happen only while the cache is empty; once a user is
                // cached, later reads return it directly. If storage has no user, every read tries
                // again.
                if (loggedInUser == null)
                {
                    updateUser();

                    if (loggedInUser != null)
                    {
                        // Every public property of the user is written to the debug output under
                        // the category "Sync()".
                        foreach (var item in loggedInUser.GetType().GetProperties())
                        {
                            System.Diagnostics.Debug.Write(
                                string.Format("{0}:[{1}]", item.Name, item.GetValue(loggedInUser)), "Sync()");

                        }

                        //update loginDate
                        loggedInUser.LoggedIn = DateTime.UtcNow;
                        // The new login time is saved back so the stored record matches the cached
                        // user.
                        new UserProvider().update(loggedInUser);
                    }
                }

                return loggedInUser;
            }
        }

        /// <summary>
        /// When true, and no environment override is set, BaseUrl switches to a different fixed
        /// server address.
        /// </summary>
        public static bool DebugMode = false;

        #region static Urls data

        public static class Urls
        {
            public static string BaseUrl
            {
                get
                {
                    // SERVICETIMESHEET_URL points the app at another server, such as the stand-in.
                    var url = Environment.GetEnvironmentVariable("SERVICETIMESHEET_URL");
                    // A value set in the environment wins over DebugMode; an empty value is
                    // treated as unset.
                    if (!string.IsNullOrEmpty(url))
                    {
                        return url;
                    }
                    if (SettingsProvider.DebugMode)
                    {
                        return "http://192.168.100.18:29367";
                    }
                    return "https://app.fieldhours.example";
                }
            }

            /// <summary>
            /// Each address is BaseUrl plus a fixed path; with base B, ProjectsUrl is
            /// "B/api/Projects".
            /// </summary>
            public static string LoginUrl { get { return $"{BaseUrl}/Account/DeviceLogin"; } }
            public static string ProjectsUrl { get { return $"{BaseUrl}/api/Projects"; } }
            public static string ClientUrl { get { return $"{BaseUrl}/api/Clients"; } }
            public static string TimeSheetUrl { get { return $"{BaseUrl}/api/Timesheets"; } }
            public static string TimeSheetEntryUrl { get { return $"{BaseUrl}/api/TimesheetEntries"; } }
            public static string TimeSheetPictureUrl { get { return $"{BaseUrl}/api/TimesheetPictures"; } }
            /// <summary>
            /// This gives the same address as TimeSheetPictureUrl.
            /// </summary>
            public static string DeleteTimeSheetPictureUrl { get { return $"{BaseUrl}/api/TimesheetPictures"; } }
            public static string MaintenanceReportUrl { get { return $"{BaseUrl}/api/maintenancereports"; } }
            public static string MaintenanceReportEntryUrl { get { return $"{BaseUrl}/api/maintenancereportEntries"; } }
            public static string ServiceReportUrl { get { return $"{BaseUrl}/api/ServiceReports"; } }
            public static string ServiceReportMaterials { get { return $"{BaseUrl}/api/Materials"; } }

            public static string EngineUrl { get { return $"{BaseUrl}/api/engines"; } }
            public static string ShipUrl { get { return $"{BaseUrl}/api/ships"; } }
        }
        #endregion
    }
}
