using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Android.Graphics;
using ServiceTimesheet.App.Native;
using ServiceTimesheet.App.Native.Activities;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using Xunit;

namespace ServiceTimesheet.Tests
{
    /// <summary>
    /// Jobs 10–13 for service reports, materials and pictures, on the stand-in phone, and the
    /// rules they rest on.
    /// </summary>
    public class ServiceReportJobTests
    {
        // Rows of the report's list as the seed's report #1 shows them: worked hours (2 entries),
        // then materials (2), then pictures.
        const string MaterialsAdd = "serviceReportList/3/listOptionActionButton";
        /// <summary>
        /// Row 6 is the pictures header: the hours header and its 2 entries take rows 0–2, and the
        /// materials header and its 2 take rows 3–5. Each material added moves every later row down
        /// by one, so tests that add one find the pictures header at 7 and its first picture at 8.
        /// </summary>
        const string PicturesAdd = "serviceReportList/6/listOptionActionButton";

        static string Photo(int width, int height)
        {
            // System.IO.Path is written out because Android.Graphics also has a Path. Each size
            // has one file name, so a later call with the same size overwrites the earlier file.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "servicetimesheet-photo-" + width + "x" + height + ".png");
            using (var image = new System.Drawing.Bitmap(width, height))
                image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }

        /// <summary>
        /// The report is read from the store on every call, so asserts see what was saved rather
        /// than an object held by a screen. Single throws when the id matches no report or more
        /// than one.
        /// </summary>
        static ServiceReport Report(int id)
        {
            return new ServiceReportProvider().Get().Single(r => r.Id == id);
        }

        /// <summary>
        /// Changes the phone's database behind the screens' backs, as a background sync does.
        /// </summary>
        static void Sql(string text)
        {
            // The command text runs as given, with no parameters, on its own connection.
            var store = new DataConnection();
            store.openConnection();
            using (var command = store.Connection.CreateCommand())
            {
                command.CommandText = text;
                command.ExecuteNonQuery();
            }
            store.closeConnection();
        }

        [Fact]
        public void AServiceReportNeedsHoursAndIsMadeFromTheTimesheet()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Row 0 is the Timesheets header. Its action button opens an empty timesheet, so
                // the worked hours total 0 and no report may be made.
                app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity");
                Assert.Contains("[dialog] Total worked hours cannot be 0.", app.Do("tap TimesheetServiceReport"));

                // Back only dismisses the dialog. Cancel then leaves the timesheet.
                app.Do("back", "tap TimesheetCancel", "until MainActivity");
                TimesheetJobTests.NewSheetWithEntry(app);
                app.Do("select TimesheetEngineSpinner 2", "type TimesheetRunningHours 41300", "type TimesheetDescription Valve check", "tap TimesheetServiceReport", "until ServicereportActivity");

                var sheet = new TimeSheetProvider().GetForProject(1).Last();
                var report = new ServiceReportProvider().Get().Single(r => r.TimesheetLocalId == sheet.LocalId);
                Assert.Equal("Valve check", report.Comments);
                Assert.Equal(41300, report.RunningHours);
                // Serial number and type come from the engine picked in the spinner, while
                // comments and running hours come from the timesheet fields typed above.
                Assert.Equal("ME-P-4471", report.SerialNumber);
                Assert.Equal("MAN 6L32/44", report.Type);
                var screen = app.Screen;
                Assert.Contains("serviceReportProject TextView \"Project: 2026001\"", screen);
                Assert.Contains("serviceReportVessel TextView \"Vessel: MV Nordic Star\"", screen);
                Assert.Contains("serviceReportTimesheet TextView \"Timesheet: L" + sheet.LocalId + " ", screen);
                Assert.Contains("serviceReportEngineName TextView \"Engine: 1\"", screen);
                Assert.Contains("listOptionText TextView \"Worked Hours (1)\"", screen);
                Assert.Contains("listOptionText TextView \"Materials (0)\"", screen);
                Assert.Contains("listOptionText TextView \"Pictures (0)\"", screen);
                // The default user gets no Submit button. The manager tests below do.
                Assert.DoesNotContain("btnSubmitGlobal", screen);

                app.Do("type serviceReportWorkDescription Springs replaced", "check serviceReportWarrenty", "check serviceReportWorkReady", "tap btnSaveGlobal", "until MainActivity");
                report = new ServiceReportProvider().Get(report.LocalId, true);
                Assert.Equal("Springs replaced", report.WorkDescription);
                // Assembly was never checked, so it must stay false while the two checked boxes
                // are stored.
                Assert.True(report.IndWarranty && report.WorkReady && !report.IndAssembly);

                // The added sheet moves the main list down by one row, so row 4 now opens a
                // timesheet rather than report #1.
                app.Do("tap expandableListView/4/listOptionActionButton", "until TimesheetActivity", "type TimesheetDescription Valve check again", "tap TimesheetServiceReport", "until ServicereportActivity");
                // A second tap reuses the report already tied to this timesheet. It copies the new
                // description into it and keeps the warranty box saved earlier.
                Assert.Single(new ServiceReportProvider().Get(), r => r.TimesheetLocalId == sheet.LocalId);
                Assert.Contains("serviceReportComments EditText \"Valve check again\"", app.Screen);
                Assert.Contains("serviceReportWarrenty CheckBox \"Warranty\" checked", app.Screen);
            }
        }

        [Fact]
        public void CancelAsksBeforeDiscardingChanges()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // Nothing was changed, so Cancel closes without asking.
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "tap btnCancelGlobal", "until MainActivity");

                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "type serviceReportComments2 Not wanted", "tap btnCancelGlobal");
                Assert.Contains("-- dialog: Are you sure you want to discard changes? [Yes] [No]", app.Screen);
                app.Do("dialog No");
                Assert.StartsWith("== ServicereportActivity", app.Screen);

                // Leaving the screen for a moment (another one over it) keeps the changes to confirm.
                var report = Android.App.StandIn.Top;
                // Another activity is started over the report screen. Coming back must not reset
                // its changes.
                report.StartActivity(new Android.Content.Intent(report, typeof(SyncActivity)));
                app.Do("until SyncActivity", "back", "until ServicereportActivity", "tap btnCancelGlobal");
                Assert.Contains("-- dialog: Are you sure you want to discard changes?", app.Screen);
                app.Do("dialog No");

                // So does coming back from a material.
                app.Do("tap serviceReportList/4/listOptionActionButton", "until MaterialActivity", "back", "until ServicereportActivity", "tap btnCancelGlobal");
                Assert.Contains("-- dialog: Are you sure you want to discard changes?", app.Screen);
                app.Do("dialog No");

                // Yes throws the typed text away, so the stored Comments2 is unchanged.
                app.Do("tap btnCancelGlobal", "dialog Yes", "until MainActivity");
                Assert.Equal("", Report(1).Comments2);
            }
        }

        [Fact]
        public void EachUnsyncedTimesheetGetsItsOwnReport()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                TimesheetJobTests.NewSheetWithEntry(app);
                // Cancelling here still leaves this report stored, because it was created when the
                // button was tapped. The count of 2 below depends on that.
                app.Do("tap TimesheetServiceReport", "until ServicereportActivity", "tap btnCancelGlobal", "until MainActivity");
                TimesheetJobTests.NewSheetWithEntry(app, "07:00", "07:30", "00:00");
                app.Do("tap TimesheetServiceReport", "until ServicereportActivity");

                // The highest local id is the sheet made last.
                var second = new TimeSheetProvider().GetForProject(1).Max(t => t.LocalId);
                Assert.Contains("serviceReportTimesheet TextView \"Timesheet: L" + second + " ", app.Screen);
                // Neither sheet has a server id yet, so both reports carry TimesheetId 0. They
                // must be kept apart by the timesheet's local id.
                Assert.Equal(2, new ServiceReportProvider().Get().Count(r => r.TimesheetId == 0));
            }
        }

        [Fact]
        public void AMaterialOrReportThatIsGoneIsToldAndItsScreenCloses()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity");
                // The rows go while the report screen is open. The tap must find them missing,
                // show a toast and leave the list recounted at 0.
                Sql("DELETE FROM [Materials]");
                Assert.Contains("[toast] Unable to find Material", app.Do("tap serviceReportList/4/listOptionActionButton", "until ServicereportActivity"));
                Assert.Contains("listOptionText TextView \"Materials (0)\"", app.Screen);

                app.Do("tap btnCancelGlobal", "until MainActivity");
                Sql("DELETE FROM [ServiceReport]");
                // A report that is gone closes its screen and returns to the main screen.
                Assert.Contains("[toast] ServiceReport could not be found", app.Do("tap expandableListView/4/listOptionActionButton", "until MainActivity"));
                Assert.StartsWith("== MainActivity", app.Screen);
            }
        }

        [Fact]
        public void ANewReportKeepsItsEditsAcrossAChildScreenAndIsStoredWhenSubmitted()
        {
            using (var app = new AppSession(signIn: true, project: 1, user: "manager", password: "manager1"))
            {
                // No list opens a report that was never stored, so the main screen is made to.
                var main = Android.App.StandIn.Top;
                main.StartActivityForResult(new Android.Content.Intent(main, typeof(ServicereportActivity)).PutExtra("ProjectId", 1), 2);
                app.Do("until ServicereportActivity", "type serviceReportComments2 Parts ordered",
                    "tap serviceReportList/1/listOptionActionButton", "until MaterialActivity", "tap btnCancelGlobal", "until ServicereportActivity");
                Assert.Contains("serviceReportComments2 EditText \"Parts ordered\"", app.Screen);

                app.Do("tap btnSubmitGlobal", "dialog Yes", "dialog Just Client", "until MainActivity");
                // The new report has no known id, so it is found by its comment.
                Assert.True(new ServiceReportProvider().Get().Single(r => r.Comments2 == "Parts ordered").Submit);
            }
        }

        [Fact]
        public void AManagerSubmitsAReportWithCheckedCcAddresses()
        {
            using (var app = new AppSession(signIn: true, project: 1, user: "manager", password: "manager1"))
            {
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity");
                Assert.Contains("serviceReportWorkDescription EditText \"Replaced cylinder head gaskets on port engine\"", app.Screen);

                // An address the check rejects stops the submit and the report stays unsubmitted.
                var said = app.Do("tap btnSubmitGlobal", "dialog Yes", "dialog-type office@example", "dialog Include");
                Assert.Contains("[toast] Invalid email address: \"office@example\"", said);
                Assert.False(Report(1).Submit);

                app.Do("tap btnSubmitGlobal", "dialog Yes", "dialog Just Client", "until MainActivity");
                Assert.True(Report(1).Submit);
                // Submitting turns editing off, as the Editable rule below requires.
                Assert.False(Report(1).Editable);

                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity");
                Assert.Contains("serviceReportWorkDescription EditText \"Replaced cylinder head gaskets on port engine\" disabled", app.Screen);
                Assert.DoesNotContain("btnSaveGlobal", app.Screen);

                // The picture screen of a submitted report is read-only. It shows only Cancel,
                // with no way to take, delete or save.
                app.Do("tap " + PicturesAdd, "until TimeSheetPictureActivity");
                Assert.Contains("btnCancel ImageButton", app.Screen);
                Assert.DoesNotContain("TakePicture", app.Screen);
                Assert.DoesNotContain("btnDelete", app.Screen);
                Assert.DoesNotContain("Save", app.Screen);
            }
        }

        [Fact]
        public void MaterialsNeedADescriptionAndOpenForEditing()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "tap " + MaterialsAdd, "until MaterialActivity");
                // A material with no description is refused, and the screen stays open for
                // correction.
                Assert.Contains("[toast] Could not save material please review all input values and try again.", app.Do("tap btnSaveGlobal"));
                Assert.StartsWith("== MaterialActivity", app.Screen);

                app.Do("type materialDescription Valve spring", "type materialNumber VS-1", "type materialQuantity 4", "tap btnSaveGlobal", "until ServicereportActivity");
                // 3 is the 2 materials from the seed plus the one just saved.
                Assert.Contains("listOptionText TextView \"Materials (3)\"", app.Screen);
                Assert.Contains("listItemText TextView \"Valve spring\"", app.Screen);

                // Row 6 is the new material: header 3, seed materials 4 and 5, new one 6.
                app.Do("tap serviceReportList/6/listOptionActionButton", "until MaterialActivity");
                Assert.Contains("materialNumber EditText \"VS-1\"", app.Screen);
                Assert.Contains("materialQuantity EditText \"4\"", app.Screen);
                app.Do("type materialQuantity 5", "tap btnCancelGlobal");
                Assert.Contains("-- dialog: Are you sure you want to discard changes?", app.Screen);
                app.Do("dialog Yes", "until ServicereportActivity");
                var material = Report(1).Materials.Single(m => m.Description == "Valve spring");
                // The discarded change to 5 is not stored, so the quantity stays 4.
                Assert.Equal(4, material.Quantity);
                // The material takes the report's server id 1.
                Assert.Equal(1, material.ServiceReportId);
            }
        }

        [Fact]
        public void MaterialCostsKeepTheirFractionsOnACommaPhone()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                try
                {
                    // nl-NL writes decimals with a comma. Setting the default as well covers
                    // threads started later without a culture of their own.
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
                    app.Do("tap refreshButton", "until Update completed");
                    // Read under the comma culture, the synced cost must keep its fraction and
                    // stay 18.50 rather than be misread.
                    Assert.Equal(18.50m, Report(1).Materials.Single(m => m.Id == 1).InternalCost);

                    app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "tap serviceReportList/4/listOptionActionButton", "until MaterialActivity",
                        "type materialQuantity 7", "tap btnSaveGlobal", "until ServicereportActivity");
                    var material = Report(1).Materials.Single(m => m.Id == 1);
                    Assert.Equal(7, material.Quantity);
                    // The external cost must keep its fraction through a save under the comma
                    // culture.
                    Assert.Equal(27.75m, material.ExternalCost);
                }
                finally
                {
                    // Reset in finally so a failing assert does not leave the comma culture behind
                    // for later tests.
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                }
            }
        }

        [Fact]
        public void APictureIsScaledStoredDescribedAndDeleted()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "tap " + PicturesAdd, "until TimeSheetPictureActivity");
                // TakePicture opens a chooser rather than a camera.
                Assert.Contains("Chooser: Select photo", app.Do("tap TakePicture"));
                app.Do("pick " + Photo(1280, 960), "until TimeSheetPictureActivity");
                // 1280x960 is scaled by 0.5 to fit 640, giving 640x480.
                Assert.Contains("Image ImageView picture 640x480", app.Screen);

                // Group 2, the pictures, is expanded so the thumbnail row is shown.
                app.Do("type Description Worn valve", "tap Save", "until ServicereportActivity", "group serviceReportList 2");
                Assert.Contains("listOptionText TextView \"Pictures (1)\"", app.Screen);
                Assert.Contains("ImageView01 ImageView picture 150x150", app.Screen);
                var picture = Report(1).TimesheetPicture.Single();
                Assert.StartsWith(System.IO.Path.Combine(Environment.GetEnvironmentVariable("DEVICE_DATA"), "app_imgDir"), picture.FileLocalPath);
                Assert.Equal(640, BitmapFactory.DecodeFile(picture.FileLocalPath).Width);
                Assert.Equal(150, BitmapFactory.DecodeFile(picture.FileLocalThumbnailPath).Height);

                app.Do("tap serviceReportList/7/listOptionActionButton", "until TimeSheetPictureActivity");
                Assert.Contains("Description EditText \"Worn valve\"", app.Screen);
                app.Do("tap btnDelete", "dialog Yes", "until ServicereportActivity");
                Assert.Contains("listOptionText TextView \"Pictures (0)\"", app.Screen);
                // Deleting only marks the row LocalyDeleted, so a later refresh can remove it from
                // the server. The report stops listing it at once.
                Assert.Equal(LocalModelState.LocalyDeleted, new TimeSheetProvider().GetPictures().Single().CurrentState);
            }
        }

        [Fact]
        public void RefreshSendsTheReportItsMaterialsAndPicturesAndDeletesDeletedOnes()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "check serviceReportAssemly", "tap btnSaveGlobal", "until MainActivity",
                    "tap expandableListView/4/listOptionActionButton", "until ServicereportActivity",
                    "tap " + MaterialsAdd, "until MaterialActivity", "type materialDescription Valve spring", "tap btnSaveGlobal", "until ServicereportActivity",
                    "tap serviceReportList/7/listOptionActionButton", "until TimeSheetPictureActivity", "tap TakePicture", "pick " + Photo(900, 1200), "until TimeSheetPictureActivity",
                    "type Description Worn valve", "tap Save", "until ServicereportActivity", "back", "until MainActivity");

                // The extra second lets the sync finish before the server's rows are read.
                app.Do("tap refreshButton", "until Update completed", "wait 1");

                Assert.True((bool)app.Server.Rows("ServiceReports").Single()["IndAssembly"]);
                Assert.Contains(app.Server.Rows("Materials"), m => (string)m["Description"] == "Valve spring" && (int)m["ServiceReportId"] == 1);
                var served = app.Server.Rows("TimesheetPictures").Single();
                Assert.Equal("Worn valve", (string)served["Description"]);
                using (var client = new WebClient())
                    Assert.Equal(640, BitmapFactory.DecodeByteArray(client.DownloadData((string)served["FilePath"]), 0, client.DownloadData((string)served["FilePath"]).Length).Height);
                var picture = Report(1).TimesheetPicture.Single();
                // After the sync the local picture carries the id the server gave it, and its
                // thumbnail stays on disk.
                Assert.Equal((int)served["Id"], picture.Id);
                Assert.True(File.Exists(picture.FileLocalThumbnailPath));

                // With the added material, the pictures header is row 7 and the picture is row 8.
                app.Do("tap expandableListView/4/listOptionActionButton", "until ServicereportActivity", "group serviceReportList 2",
                    "tap serviceReportList/8/listOptionActionButton", "until TimeSheetPictureActivity", "tap btnDelete", "dialog Yes", "until ServicereportActivity", "back", "until MainActivity",
                    "tap refreshButton", "until Update completed", "wait 1");
                Assert.Empty(app.Server.Rows("TimesheetPictures"));
                Assert.Empty(Report(1).TimesheetPicture);
            }
        }

        [Fact]
        public void RefreshGoesOnWhenAPicturesFilesCannotBeDownloaded()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                var url = Environment.GetEnvironmentVariable("SERVICETIMESHEET_URL");
                using (var client = new WebClient())
                {
                    client.Headers.Add("device-id", "STANDIN0001");
                    // A picture row is posted straight to the server with file paths that were
                    // never uploaded.
                    client.UploadString(url + "/api/TimesheetPictures", "{\"Id\":0,\"ServiceReportId\":1,\"Description\":\"Lost\",\"FilePath\":\"" + url + "/files/lost.png\",\"ThumbnailFilePath\":\"" + url + "/files/lost_thumbnail.png\"}");
                }

                // The refresh must still complete and store the row without its files.
                app.Do("tap refreshButton", "until Update completed", "wait 2");
                Assert.Equal("Lost", Report(1).TimesheetPicture.Single().Description);
                Assert.StartsWith("== MainActivity", app.Screen);
            }
        }

        [Fact]
        public void PicturesAreScaledToFitTheirBounds()
        {
            Func<int, int, Bitmap> photo = (w, h) => BitmapFactory.DecodeFile(Photo(w, h));

            // 1280x960 in a 640x640 box scales by 0.5, giving 640x480.
            var wide = TimeSheetPictureActivity.ResizeImage(photo(1280, 960), 640, 640);
            Assert.Equal(new[] { 640, 480 }, new[] { wide.Width, wide.Height });
            // 900x1200 scales by 640/1200, giving 480x640.
            var tall = TimeSheetPictureActivity.ResizeImage(photo(900, 1200), 640, 640);
            Assert.Equal(new[] { 480, 640 }, new[] { tall.Width, tall.Height });
            var original = photo(300, 200);
            // A bound of 0 returns the same bitmap unscaled.
            Assert.Same(original, TimeSheetPictureActivity.ResizeImage(original, 0, 640));
        }

        [Fact]
        public void AReportIsEditableUntilSignedOrSubmittedAndNumberedByYearAndId()
        {
            // The text "NULL" counts as unsigned. Any other signer, or a submit, ends editing.
            Assert.True(new ServiceReport { SignedBy = "NULL" }.Editable);
            Assert.False(new ServiceReport { SignedBy = "manager" }.Editable);
            Assert.False(new ServiceReport { Submit = true }.Editable);
            // ServiceNumber is "S", the creation year, then the id padded to three digits: 7 gives
            // 007. 1234 is kept whole, not cut.
            Assert.Equal("S2023007", new ServiceReport { Id = 7, CreateDate = new DateTime(2023, 5, 1) }.ServiceNumber);
            Assert.Equal("S20231234", new ServiceReport { Id = 1234, CreateDate = new DateTime(2023, 5, 1) }.ServiceNumber);
        }

        [Fact]
        public void AReportGetsItsMaterialsAndPicturesByServerOrLocalIdWithoutDeletedOnes()
        {
            using (new AppSession())
            {
                var provider = new ServiceReportProvider();
                var pictures = new TimeSheetProvider();
                int synced, local;
                // One report has server id 5 and one is only local. Children link by
                // ServiceReportId to the first and by the local id to the second.
                provider.Create(new ServiceReport { Id = 5, TimesheetId = 0 }, out synced);
                provider.Create(new ServiceReport { TimesheetId = 0 }, out local);
                provider.Create(new Materials { ServiceReportId = 5, Description = "by server id" });
                provider.Create(new Materials { ServiceReportLocalId = local, Description = "by local id" });
                provider.Create(new Materials { ServiceReportLocalId = local, Description = "deleted" }, LocalModelState.LocalyDeleted);
                pictures.Create(new TimesheetPicture { ServiceReportId = 5, Description = "by server id" });
                pictures.Create(new TimesheetPicture { LocalServiceReportId = local, Description = "by local id" });
                pictures.Create(new TimesheetPicture { LocalServiceReportId = local, Description = "deleted" }, LocalModelState.LocalyDeleted);

                // Each report must list exactly its own child, and never the one marked
                // LocalyDeleted.
                foreach (var report in new[] { provider.Get(synced, true), provider.Get().Single(r => r.LocalId == local) })
                {
                    var expected = report.Id == 5 ? "by server id" : "by local id";
                    Assert.Equal(expected, report.Materials.Single().Description);
                    Assert.Equal(expected, report.TimesheetPicture.Single().Description);
                }
            }
        }
    }
}
