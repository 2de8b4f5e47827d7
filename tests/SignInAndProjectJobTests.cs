/*
 * Drives the app end to end through an AppSession used as a scripted phone. Do takes text steps
 * such as type, tap, go, back, until, wait, dialog and group, and returns what the app said as
 * tagged toast, service and notification lines. Screen gives a text dump of the current activity.
 * The tests check that dump, then the local store read back through the providers and the shared
 * preferences. Each test opens its own session in a using block, and some open a second one to try
 * another path; the session's server can be changed or shut down mid-test to steer a sync.
 */
using System;
using System.Linq;
using System.Net;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Services;
using Xunit;

namespace ServiceTimesheet.Tests
{
    /// <summary>
    /// Jobs 1–6 and 14–16 as a person does them on the stand-in phone.
    /// </summary>
    public class SignInAndProjectJobTests
    {
        /// <summary>
        /// Counts the dump lines whose trimmed text starts with the view id followed by a space, so
        /// a longer id sharing that prefix is not counted; with all three projects listed it
        /// returns 3.
        /// </summary>
        static int Rows(string screen, string id)
        {
            return screen.Split('\n').Count(l => l.Trim().StartsWith(id + " "));
        }

        [Fact]
        public void StartShowsTheSignInScreenWhenNobodyIsSignedIn()
        {
            using (var app = new AppSession())
            {
                // A dump starts with a header naming the activity, and each view line reads id,
                // widget type, then its quoted text.
                Assert.StartsWith("== LoginActivity", app.Screen);
                Assert.Contains("txtUsername EditText \"\"", app.Screen);
                Assert.Contains("txtPassword EditText \"\"", app.Screen);
                Assert.Contains("errorOutput TextView \"\"", app.Screen);
                Assert.Contains("button_login Button \"Login\"", app.Screen);
            }
        }

        [Fact]
        public void ALaterStartShowsTheChosenProjectAndStartsTheSyncService()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Restart returns everything said while starting, so the test can check the sync
                // service was started and the sign-in screen never appeared on the way.
                var said = app.Restart();

                Assert.Contains("[service] started SyncService", said);
                Assert.DoesNotContain("LoginActivity", said);
                Assert.StartsWith("== MainActivity", app.Screen);
                Assert.Contains("\"Main engine overhaul\"", app.Screen);
            }
        }

        [Fact]
        public void SignInShowsTheServersReasonForWrongOrEmptyCredentialsAndWorksAgain()
        {
            using (var app = new AppSession())
            {
                // The until steps are used wherever the outcome depends on a server round trip.
                var said = app.Do("type txtUsername engineer", "type txtPassword wrong", "tap button_login", "until Invalid username");
                Assert.Contains("[toast] Invalid username or password.", said);
                Assert.Contains("errorOutput TextView \"Invalid username or password.\"", app.Screen);
                // The sign-in button must not stay disabled after a failure, or the user could not
                // try again.
                Assert.DoesNotContain("\"Login\" disabled", app.Screen);

                // Typing nothing clears the password; the empty field gets a different reason than
                // a wrong one, and nothing is stored.
                said = app.Do("type txtPassword", "tap button_login", "until required");
                Assert.Contains("[toast] Username and password are required", said);
                Assert.Null(new UserProvider().Get());
            }
        }

        [Fact]
        public void SignInWithTheGoKeyStoresTheUserAndTheFirstSyncLoadsTheProjects()
        {
            using (var app = new AppSession())
            {
                // The go step presses the keyboard action on the password field instead of tapping
                // the button; the final wait gives the first sync time before the store is read.
                var said = app.Do("type txtUsername manager", "type txtPassword manager1", "go txtPassword", "until SelectProjectActivity", "wait 1");

                Assert.Contains("[service] started SyncService", said);
                var user = new UserProvider().Get();
                Assert.Equal("manager", user.UserName);
                Assert.Equal("Manager", user.UserRoles);
                // The stored device id is the one the session's phone reports; the same value is
                // sent as the device-id header further down.
                Assert.Equal("STANDIN0001", user.DeviceId);
                var projects = new ProjectProvider().Get();
                Assert.Equal(new[] { "Main engine overhaul", "Generator service", "Shaft seal inspection" }, projects.Select(p => p.Name));
                Assert.Equal("Nordic Shipping BV", projects[0].Client.Name);
                Assert.Equal(2, projects[0].Timesheets.Count);
                Assert.Equal(2, projects[0].Timesheets[0].Entries.Count);
                Assert.Single(projects[0].ServiceReports);
                // Fetching by id returns the project with its ship and that ship's engines.
                Assert.Equal(3, new ProjectProvider().Get(1).Ship.Engines.Count);
                Assert.Equal(2, new ClientProvider().Get().Count);
            }
        }

        [Fact]
        public void ChoosingAProjectStoresItAndTheMainScreenShowsIt()
        {
            using (var app = new AppSession(signIn: true))
            {
                // Each list row shows number and name, plus a subtitle with vessel, client and
                // last modified date.
                Assert.Contains("\"2026001: Main engine overhaul\"", app.Screen);
                Assert.Contains("\"Vessel: MV Nordic Star Client: Nordic Shipping BV - Last modified: 04/11/2026\"", app.Screen);

                // project_list/0 addresses a list row by index.
                app.Do("tap project_list/0", "until MainActivity");

                // The preference holds the chosen project's id; the default 0 stands for no
                // choice.
                Assert.Equal(1, AppSession.Preferences.GetInt("ActiveProject", 0));
                var screen = app.Screen;
                Assert.Contains("selectProjectButton Toolbar \"Main engine overhaul\" / \"Client: Nordic Shipping BV - Last modified: 04/11/2026\"", screen);
                Assert.Contains("shipNameView TextView \"MV Nordic Star\"", screen);
                Assert.Contains("listOptionText TextView \"Timesheets\"", screen);
                // The expected date is read from the stored timesheet, so the check does not
                // depend on when the data was created.
                Assert.Contains("listItemText TextView \"#1 - " + new TimeSheetProvider().Get(1).CreateDate.ToString("dd/MM/yyyy") + " (Open)\"", screen);
                Assert.Contains("(Approved)\"", screen);
                Assert.Contains("listOptionText TextView \"Service Reports\"", screen);
                Assert.Contains("listItemText TextView \"#1 S2026001 (Open)\"", screen);

                // The third project's screen shows "(unknown)" for the ship.
                app.Do("tap selectProjectButton", "until SelectProjectActivity", "tap project_list/2", "until MainActivity");
                Assert.Contains("shipNameView TextView \"(unknown)\"", app.Screen);
            }
        }

        [Fact]
        public void TheProjectFilterMatchesNameIdClientAndVesselInAnyCase()
        {
            using (var app = new AppSession(signIn: true))
            {
                Assert.Equal(3, Rows(app.Screen, "listitem_project_name_txt"));

                app.Do("type SelectionFilter GENERATOR");
                Assert.Equal(1, Rows(app.Screen, "listitem_project_name_txt"));
                // Checks the list view's child count as well as the dump, so the filter must
                // really drop rows from the list.
                Assert.Equal(1, ((Android.Views.ViewGroup)app.Phone.Find("project_list")).ChildCount);
                Assert.Contains("\"2026002: Generator service\"", app.Screen);

                // Matching on the project number.
                app.Do("type SelectionFilter 2026003");
                Assert.Contains("\"2026003: Shaft seal inspection\"", app.Screen);
                Assert.Equal(1, Rows(app.Screen, "listitem_project_name_txt"));

                // A lower-case client name matches two projects; tapping the search button keeps
                // the filter applied.
                app.Do("type SelectionFilter nordic shipping", "tap ImageButtonSearch");
                Assert.Equal(2, Rows(app.Screen, "listitem_project_name_txt"));

                // Matching on the vessel name.
                app.Do("type SelectionFilter barge");
                Assert.Equal(1, Rows(app.Screen, "listitem_project_name_txt"));

                // Clearing the filter brings back all three rows.
                app.Do("type SelectionFilter");
                Assert.Equal(3, Rows(app.Screen, "listitem_project_name_txt"));
            }
        }

        [Fact]
        public void ProjectSelectionComesBackUntilAProjectIsChosen()
        {
            using (var app = new AppSession())
            {
                // Without a sign-in, back ends on the main screen with no project subtitle.
                app.Do("back");
                Assert.StartsWith("== MainActivity", app.Screen);
                Assert.DoesNotContain("Last modified", app.Screen);
            }
            using (var app = new AppSession(signIn: true, project: 2))
            {
                // Back on the selection screen keeps it open; only tapping a row leaves it.
                app.Do("tap selectProjectButton", "until SelectProjectActivity", "back");
                Assert.StartsWith("== SelectProjectActivity", app.Screen);

                app.Do("tap project_list/0", "until MainActivity");
                Assert.Contains("\"Main engine overhaul\"", app.Screen);
            }
        }

        [Fact]
        public void RefreshPullsTheServersDataOrSaysThereIsNoConnection()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Adds a timesheet straight on the server under this device, so the refresh has
                // something new to pull; Id 0 leaves the id to the server.
                using (var client = new WebClient())
                {
                    client.Headers.Add("device-id", "STANDIN0001");
                    client.UploadString(Environment.GetEnvironmentVariable("SERVICETIMESHEET_URL") + "/api/Timesheets", "{\"Id\":0,\"ProjectId\":1,\"CreateDate\":\"2026-12-01T08:00:00\",\"Status\":\"Open\"}");
                }

                var said = app.Do("tap refreshButton", "until Update completed");
                Assert.Contains("[toast] Start updating...", said);
                // Project 1 already has two timesheets, so the pulled one shows as #3.
                Assert.Contains("\"#3 - ", app.Screen);
                // The button line ends right after its type, so it carries no extra text or
                // disabled mark once the update is done.
                Assert.Contains("refreshButton ImageButton\n", app.Screen);

                // With the server gone, the next refresh must report no connection.
                app.Server.Dispose();
                said = app.Do("tap refreshButton", "until Update failed");
                Assert.Contains("[toast] Update failed: No internet connection", said);
                Assert.Contains("refreshButton ImageButton\n", app.Screen);
            }
            using (var app = new AppSession(signIn: true))
            {
                // The selection screen's refresh button is RefreshButton, capitalized unlike the
                // main screen's.
                Assert.Contains("[toast] Update completed", app.Do("tap RefreshButton", "until Update completed"));
                Assert.Equal(3, Rows(app.Screen, "listitem_project_name_txt"));
            }
        }

        [Fact]
        public void AJsonServiceUsedAgainAnswersEachCallOnceAndSendsTheDeviceIdOnce()
        {
            using (var app = new AppSession(signIn: true))
            {
                var service = new JsonService();
                var answers = new System.Collections.Generic.List<string>();
                Action<Exception> failed = e => answers.Add(e.Message);
                // One JsonService is reused for every call; the wait after each lets its callback
                // run before the next call starts.
                service.Get<System.Collections.Generic.List<Ship>>(SettingsProvider.Urls.ShipUrl, r => answers.Add(r.Count + " ships"), failed);
                app.Do("wait 1");
                service.Get<System.Collections.Generic.List<Engine>>(SettingsProvider.Urls.EngineUrl, r => answers.Add(r.Count + " engines"), failed);
                app.Do("wait 1");
                foreach (var material in new[] { "Valve spring", "Gasket" })
                {
                    service.Post<Materials>(SettingsProvider.Urls.ServiceReportMaterials, "{\"ServiceReportId\":1,\"Description\":\"" + material + "\"}", r => answers.Add("material " + r.Id), failed);
                    app.Do("wait 1");
                }

                // Exactly four answers in call order show each callback fired once; material ids 3
                // and 4 show each post created one record.
                Assert.Equal(new[] { "2 ships", "5 engines", "material 3", "material 4" }, answers);
            }
        }

        [Fact]
        public void ClearDataAsksThenWipesTheDeviceAndSignsOut()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Declining the dialog leaves all three projects and the main screen in place.
                app.Do("tap logoutButton", "dialog No");
                Assert.Equal(3, new ProjectProvider().Get().Count);
                Assert.StartsWith("== MainActivity", app.Screen);

                app.Do("tap logoutButton", "dialog Yes", "until LoginActivity");
                Assert.Empty(new ProjectProvider().Get());
                Assert.Null(new UserProvider().Get());
                // The default -1 makes the check fail if the key is gone, so the preference must
                // really be reset to 0.
                Assert.Equal(0, AppSession.Preferences.GetInt("ActiveProject", -1));
            }
            using (var app = new AppSession(signIn: true))
            {
                // The selection screen's clear button is buttonLogout.
                app.Do("tap buttonLogout", "dialog Yes", "until LoginActivity");
                Assert.Empty(new ProjectProvider().Get());
            }
        }

        [Fact]
        public void ADeviceTheServerLocksIsWipedAndShowsTheAccountScreenOnTheNextStart()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Leaving the device with the signed-in user but with the flag false is enough to
                // lock it; the trailing wait lets the lock be stored after the update.
                app.Server.SetDevice("STANDIN0001", "manager", false);
                app.Do("tap refreshButton", "until Update completed", "wait 1");
                Assert.True(new UserProvider().Get().Locked);

                app.Restart();
                // On the next start the locked device shows the account screen and the projects
                // are gone.
                Assert.StartsWith("== AccountAndDisconnectActivity", app.Screen);
                Assert.Empty(new ProjectProvider().Get());

                // Back does not leave the account screen.
                app.Do("back");
                Assert.StartsWith("== AccountAndDisconnectActivity", app.Screen);
            }
        }

        [Fact]
        public void TheLockConditionIsALockedDeviceOrAnotherUser()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // A refresh with the server unchanged leaves the user unlocked, as a baseline.
                app.Do("tap refreshButton", "until Update completed", "wait 1");
                Assert.False(new UserProvider().Get().Locked);

                // With the flag true but the device given to another user, the next refresh locks
                // it.
                app.Server.SetDevice("STANDIN0001", "engineer", true);
                app.Do("tap refreshButton", "until Update completed", "wait 1");
                Assert.True(new UserProvider().Get().Locked);
            }
        }

        [Fact]
        public void TheLogButtonShowsTheEntriesThatSyncErrorsWrote()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // An entry written through DataConnection.Log is what the log screen lists.
                DataConnection.Log("Could not Create Project: Test");
                app.Do("tap logButton", "until LogEntryActivity");
                Assert.Contains("LogEntryGroupTitle TextView \"Logs\"", app.Screen);

                // Expands group 0 of the expandable list so its entries appear in the dump.
                app.Do("group expandableLogEntries 0");
                Assert.Contains("LogEntryMessage TextView \"Could not Create Project: Test\"", app.Screen);
                // Only the day is compared, using the UTC date.
                Assert.Contains("LogEntryDate TextView \"" + DateTime.UtcNow.ToString("dd/MM/yyyy"), app.Screen);
            }
        }

        [Fact]
        public void ARefreshTwoDaysAfterTheLastSignInRemindsWithANotification()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Writes the sign-in time straight into the user table, three days back, in the
                // same text format the app stores.
                var store = new DataConnection();
                store.openConnection();
                using (var command = store.Connection.CreateCommand())
                {
                    command.CommandText = "UPDATE [User] SET LoggedIn = @date";
                    command.Parameters.AddWithValue("@date", DateTime.UtcNow.AddDays(-3).ToString("yyyy/MM/dd HH:mm"));
                    command.ExecuteNonQuery();
                }
                store.closeConnection();

                var said = app.Do("tap refreshButton", "until Update completed");

                Assert.Contains("[notification] Please don't forget me.: Do you have any new timesheets to fill out?", said);
                // The refresh also moved the stored sign-in time forward to about now.
                Assert.True(new UserProvider().Get().LoggedIn > DateTime.UtcNow.AddDays(-1.1));
            }
        }

        [Fact]
        public void SyncErrorsOfAChildAreCollectedOnTheRoot()
        {
            // Only the root gets an error list; the child and grandchild start without one.
            var root = new SyncStats { Errors = new System.Collections.Generic.List<string>() };
            var child = new SyncStats();
            child.SetParent(root);
            new SyncStats().SetParent(child);

            // The grandchild's error passes through the child up to the root, after which the
            // child's own error is added.
            child.Children[0].AddError("lost");
            child.AddError("late");

            Assert.Equal(new[] { "lost", "late" }, root.Errors);
            // The child keeps no copy; errors live only on the root.
            Assert.Null(child.Errors);
            // A stats object with no parent and no list has nowhere to put an error and throws.
            Assert.Throws<NullReferenceException>(() => new SyncStats().AddError("nowhere"));
        }
    }
}
