/*
 * Drives the app through AppSession scripts of taps, picker values, dialog answers and "until"
 * waits, then checks the screen text, the toasts in the returned text, the local TimeSheetProvider
 * store and the server's rows. Each test opens its own session in a using block, and the shared
 * helpers open a new sheet or entry and fill in the pickers. Tests that change the current culture
 * or the TZ variable put them back in finally blocks. The other tests call the store, the
 * duplicate check, the email validators and the Editable rules directly. They also read a
 * LocalModel back from a table that is built through a non-public method.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ServiceTimesheet.App.Native;
using ServiceTimesheet.App.Native.Activities;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using Xunit;

namespace ServiceTimesheet.Tests
{
    /// <summary>
    /// Jobs 7–9 and 13 for timesheets, on the stand-in phone, and the rules they rest on.
    /// </summary>
    public class TimesheetJobTests
    {
        /// <summary>
        /// Opens a new timesheet of project 1 and adds an entry on Monday 14 December 2026.
        /// </summary>
        internal static string NewSheetWithEntry(AppSession app, string start = "08:00", string stop = "17:30", string breakTime = "00:30")
        {
            // Row 0 of the project's list starts a new timesheet; the later tests save from it and
            // cancel from it.
            app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity");
            return AddEntry(app, start, stop, breakTime);
        }

        internal static string AddEntry(AppSession app, string start, string stop, string breakTime)
        {
            // Row 0 of the entries list opens a new entry, and every picker is set before
            // buttonSave. The returned text is what callers search for a refusal toast.
            return app.Do("tap TimesheetChildren/0/listOptionActionButton", "until TimeSheetEntryActivity",
                "tap start_Date", "date 2026-12-14", "tap start", "time " + start, "tap stop", "time " + stop,
                "tap breakTime", "time " + breakTime, "tap buttonSave", "wait 0.2");
        }

        [Fact]
        public void ANewTimesheetTakesTheEngineFieldsAndIsListedAfterSave()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity");
                Assert.Contains("TimesheetShip TextView \"Main engine overhaul\"", app.Screen);
                Assert.Contains("TimesheetExecutedBy TextView \"engineer\"", app.Screen);
                // A new sheet's engine spinner starts on its first item, "Other", out of five.
                Assert.Contains("selected 0 \"Other\" of 5", app.Screen);

                // The second engine is picked before the first, so the engine type and serial
                // number shown must come from the last choice.
                app.Do("select TimesheetEngineSpinner 2", "select TimesheetEngineSpinner 1", "type TimesheetDescription Valve check", "type TimesheetLocation Quay 4");
                Assert.Contains("TimesheetEngineType EditText \"MAN 6L32/44\"", app.Screen);
                Assert.Contains("TimesheetSerialNumber EditText \"ME-P-4471\"", app.Screen);

                var said = app.Do("tap TimesheetSave", "until MainActivity");
                Assert.Contains("[toast] Timesheet saved", said);
                // A sheet that has not reached the server has Id 0. The list shows it by its local
                // id with an L prefix and the current UTC date.
                var sheet = new TimeSheetProvider().GetForProject(1).Single(t => t.Id == 0);
                Assert.Equal("Valve check", sheet.Description);
                Assert.Equal("ME-P-4471", sheet.SerialNumber);
                Assert.Contains("\"L" + sheet.LocalId + " - " + DateTime.UtcNow.ToString("dd/MM/yyyy") + " (Open)\"", app.Screen);

                app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity", "type TimesheetDescription Not wanted", "tap TimesheetCancel", "until MainActivity");
                // The cancelled sheet is not stored, so the project holds its two existing sheets
                // plus the one saved above.
                Assert.Equal(3, new TimeSheetProvider().GetForProject(1).Count);
            }
        }

        [Fact]
        public void ASignedTimesheetShowsItsApprovalAndIsReadOnly()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/2/listOptionActionButton", "until TimesheetActivity");
                var screen = app.Screen;

                Assert.Contains("TimesheetComment TextView \"Comment by manager\"", screen);
                Assert.Contains("TimesheetCommentText TextView \"Approved. thank you\"", screen);
                // A signed sheet shows its fields disabled and hides Save, Submit and the engine
                // spinner.
                Assert.Contains("TimesheetDescription EditText \"Inspection starboard engine\" disabled", screen);
                Assert.DoesNotContain("TimesheetSave", screen);
                Assert.DoesNotContain("TimesheetSubmit", screen);
                Assert.DoesNotContain("TimesheetEngineSpinner", screen);
            }
        }

        [Fact]
        public void EntriesAreTimedWithThePickersAndRefusedWithNoHoursOrOverlapping()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity", "tap TimesheetChildren/0/listOptionActionButton", "until TimeSheetEntryActivity");
                // An empty entry has no worked time, so saving it is refused.
                Assert.Contains("[toast] Total worked hours cannot be 0", app.Do("tap buttonSave"));

                // 08:00 to 18:00 less a 30-minute break is 570 minutes: 480 are worked and 90
                // (01:30) are overtime. The 01:15 of wait and travel is not taken off; it is shown
                // apart.
                app.Do("tap start_Date", "date 2026-12-14", "tap start", "time 08:00", "tap stop", "time 18:00", "tap breakTime", "time 00:30", "tap WaitAndTravelTime", "time 01:15", "type TraveledKm 42");
                Assert.Contains("textViewTotalWorked TextView \"Worked: 08:00\"", app.Screen);
                Assert.Contains("overtime TextView \"Overtime: 01:30\"", app.Screen);
                Assert.Contains("WaitAndTravelTime EditText \"01:15\"", app.Screen);

                // The clear buttons reset the break and the wait time to 00:00 and empty the stop
                // field, which drops the worked total to 00:00.
                app.Do("tap clearBreak", "tap clearWaitAndTravelTime", "tap clearStop");
                Assert.Contains("breakTime EditText \"00:00\"", app.Screen);
                Assert.Contains("WaitAndTravelTime EditText \"00:00\"", app.Screen);
                Assert.Contains("stop EditText \"\"", app.Screen);
                Assert.Contains("textViewTotalWorked TextView \"Worked: 00:00\"", app.Screen);

                // 08:00 to 12:00 with no break lists as 04:00 worked with 00:00 overtime in
                // brackets.
                app.Do("tap stop", "time 12:00", "tap buttonSave", "until TimesheetActivity");
                Assert.Contains("listItemText TextView \"14/12/2026 - 04:00 (00:00)\"", app.Screen);
                // The entry still has server Id 0, and it is tied to its sheet through a non-zero
                // local timesheet id.
                var entry = new TimeSheetProvider().GetEntries().Single(e => e.Id == 0);
                Assert.Equal(42, entry.TraveledKilometers);
                Assert.NotEqual(0, entry.LocalTimesheetId);

                // 11:00 to 15:00 overlaps 08:00 to 12:00, so the save is refused and the entry
                // screen stays open. The sheet is named #0 because it has no server id yet.
                var said = AddEntry(app, "11:00", "15:00", "00:00");
                Assert.Contains("[toast] Entry [14/12/2026 11:00 - 14/12/2026 15:00] overlaps with Timesheet #0 overtime entry [14/12/2026 08:00 - 14/12/2026 12:00]", said);
                Assert.StartsWith("== TimeSheetEntryActivity", app.Screen);

                // Back drops the refused entry. Row 1 is the saved entry, and when it is stretched
                // to 13:00 it is updated in place and not checked against itself, so only one
                // entry remains.
                app.Do("back", "until TimesheetActivity", "tap TimesheetChildren/1/listOptionActionButton", "until TimeSheetEntryActivity");
                Assert.Contains("start EditText \"08:00\"", app.Screen);
                app.Do("tap stop", "time 13:00", "tap buttonSave", "until TimesheetActivity");
                Assert.Contains("\"14/12/2026 - 05:00 (00:00)\"", app.Screen);
                Assert.Single(new TimeSheetProvider().GetEntries(), e => e.Id == 0);
            }
        }

        [Fact]
        public void AStartPickedPastTheStopAndThenCorrectedLeavesTheStopOnItsDay()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                // The 18:00 start lies past the 17:00 stop before it is changed to 09:00. A worked
                // total of 08:00 with no overtime shows that the stop ends on the same day as the
                // 09:00 start.
                app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity", "tap TimesheetChildren/0/listOptionActionButton", "until TimeSheetEntryActivity",
                    "tap start_Date", "date 2026-12-14", "tap start", "time 08:00", "tap stop", "time 17:00", "tap start", "time 18:00", "tap start", "time 09:00");
                Assert.Contains("textViewTotalWorked TextView \"Worked: 08:00\"", app.Screen);
                Assert.Contains("overtime TextView \"Overtime: 00:00\"", app.Screen);
            }
        }

        [Fact]
        public void AnEntryKeepsItsDayOnAMonthFirstPhone()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                try
                {
                    // Under a month-first culture the entry must still be stored on the picked
                    // day, ending at the default 17:30 stop.
                    CultureInfo.CurrentCulture = new CultureInfo("en-US");
                    NewSheetWithEntry(app);
                    Assert.Equal(new DateTime(2026, 12, 14, 17, 30, 0), new TimeSheetProvider().GetEntries().Single(e => e.Id == 0).Stop);
                }
                finally
                {
                    // Restored in finally so that a failed assertion still leaves later tests on
                    // en-GB.
                    CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                }
            }
        }

        [Fact]
        public void ANewEntryStartsOnTheLocalDayAndTimeAndACancelledPickerSetsNothing()
        {
            // The previous TZ value is kept so that the finally block can put it back.
            var zone = Environment.GetEnvironmentVariable("TZ");
            // A day away from UTC: Kiritimati is 14 hours ahead of it, Honolulu 10 behind.
            Environment.SetEnvironmentVariable("TZ", DateTime.UtcNow.Hour >= 10 ? "Pacific/Kiritimati" : "Pacific/Honolulu");
            // TimeZoneInfo caches the local zone, so the cache is cleared for DateTime.Now to
            // follow the new TZ value.
            TimeZoneInfo.ClearCachedData();
            long half = TimeSpan.FromMinutes(30).Ticks;
            // Rounds the local time up to the next half hour: 09:07 becomes 09:30. The minus one
            // keeps an exact 09:30 at 09:30 rather than moving it on to 10:00.
            Func<string> picker = () => "(time picker) " + new DateTime((DateTime.Now.Ticks + half - 1) / half * half).ToString("HH:mm");
            try
            {
                using (var app = new AppSession(signIn: true, project: 1))
                {
                    app.Do("tap expandableListView/0/listOptionActionButton", "until TimesheetActivity", "tap TimesheetChildren/0/listOptionActionButton", "until TimeSheetEntryActivity");
                    // The date field defaults to the local date. In the chosen zone this is a
                    // different day from the UTC date.
                    Assert.Contains("start_Date EditText \"" + DateTime.Now.ToString("dd/MM/yyyy") + "\"", app.Screen);

                    var before = picker();
                    app.Do("tap start");
                    // The time is computed before and after the tap, so the check still passes if
                    // a half-hour boundary falls between them.
                    Assert.True(app.Screen.Contains(before) || app.Screen.Contains(picker()), app.Screen);
                    // Back dismisses the start picker without setting a time. With only a stop,
                    // worked time is zero and the save is refused.
                    Assert.Contains("[toast] Total worked hours cannot be 0", app.Do("back", "tap stop", "time 17:00", "tap buttonSave"));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                // The cache is cleared again so the restored TZ takes effect for later tests.
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SubmittingChecksTheCcAddressesAndMakesTheSheetReadOnly()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                NewSheetWithEntry(app);
                // A single bad item in the comma-separated list stops the submit, and the sheet
                // stays unsubmitted.
                var said = app.Do("tap TimesheetSubmit", "dialog Yes", "dialog-type someone@example.com, not an address", "dialog Include CC");
                Assert.Contains("[toast] Invalid email address: \"not an address\"", said);
                var sheet = new TimeSheetProvider().GetForProject(1).Single(t => t.Id == 0);
                Assert.False(sheet.Submit);

                app.Do("tap TimesheetSubmit", "dialog Yes", "dialog-type someone@example.com, boss@example.com", "dialog Include CC", "until MainActivity");
                sheet = new TimeSheetProvider().Get(sheet.LocalId, true);
                Assert.True(sheet.Submit);
                Assert.Equal("Pending Approval", sheet.Status);
                // The stored CC list has its comma turned into a period, the same replacement the
                // local-store test shows for the description.
                Assert.Equal("someone@example.com. boss@example.com", sheet.CCAdress);
                Assert.False(sheet.Editable);

                // Row 3 is the new sheet after the project's two existing ones. Pending approval
                // makes it read-only.
                app.Do("tap expandableListView/3/listOptionActionButton", "until TimesheetActivity");
                Assert.Contains("TimesheetDescription EditText \"\" disabled", app.Screen);
                Assert.DoesNotContain("TimesheetSave", app.Screen);

                app.Do("tap TimesheetSubmit", "dialog Yes", "dialog Just to the Client", "until MainActivity");
                // Submitting again and sending only to the client leaves the CC list empty.
                Assert.Equal("", new TimeSheetProvider().Get(sheet.LocalId, true).CCAdress);
            }
        }

        [Fact]
        public void RefreshSendsNewSheetsWithTheirEntriesAndShowsTheServersIds()
        {
            using (var app = new AppSession(signIn: true, project: 1))
            {
                NewSheetWithEntry(app);
                app.Do("tap TimesheetSubmit", "dialog Yes", "dialog-type boss@example.com", "dialog Include CC", "until MainActivity");
                // The second sheet, 07:00 to 07:30, is saved but not submitted, so the refresh
                // uploads one submitted sheet and one open sheet.
                NewSheetWithEntry(app, "07:00", "07:30", "00:00");
                app.Do("tap TimesheetSave", "until MainActivity");

                app.Do("tap refreshButton", "until Update completed");

                var sheets = app.Server.Rows("Timesheets");
                // The server numbers the two new sheets 3 and 4 after the sheets it already held,
                // which brings it to four rows.
                var submitted = sheets.Single(t => (int)t["Id"] == 3);
                Assert.True((bool)submitted["Submit"]);
                Assert.Equal("Pending Approval", (string)submitted["Status"]);
                Assert.Equal("boss@example.com", (string)submitted["CCAdress"]);
                Assert.Equal(4, sheets.Count);
                var entries = app.Server.Rows("TimesheetEntries").Where(e => (int)e["TimesheetId"] >= 3).ToList();
                // Each uploaded entry keeps its start, and the entries arrive in the order their
                // sheets were created.
                Assert.Equal(new[] { "2026-12-14T08:00:00", "2026-12-14T07:00:00" }, entries.Select(e => ((DateTime)e["Start"]).ToString("s")));
                Assert.Contains("\"#3 - ", app.Screen);
                Assert.Contains("\"#4 - ", app.Screen);
                // Once the server ids are known, the list shows #3 and #4 and no longer shows any
                // L-prefixed local labels.
                Assert.DoesNotContain("\"L", app.Screen);
                // The locally stored entry is rewritten to point at its sheet's server id.
                Assert.Equal(3, new TimeSheetProvider().Get(3).Entries.Single().TimesheetId);
            }
        }

        [Fact]
        public void DuplicatesAreOverlapsWithOtherEntriesIncludingTouchingOnes()
        {
            using (new AppSession())
            {
                var provider = new TimeSheetProvider();
                // The one stored entry runs from 08:00 to 12:00 on sheet 2, with server Id 7.
                provider.Create(new TimesheetEntry { Id = 7, TimesheetId = 2, LocalTimesheetId = 1, Date = new DateTime(2026, 12, 14), Start = new DateTime(2026, 12, 14, 8, 0, 0), Stop = new DateTime(2026, 12, 14, 12, 0, 0) });
                Func<int, int, int, int, string> check = (id, localId, from, to) => provider.CheckforDuplicates(new TimesheetEntry
                {
                    Id = id,
                    LocalId = localId,
                    Start = new DateTime(2026, 12, 14, from, 0, 0),
                    Stop = new DateTime(2026, 12, 14, to, 0, 0)
                });

                // An entry that only touches the stored one at 12:00 still counts as overlapping.
                Assert.Equal("Entry [14/12/2026 12:00 - 14/12/2026 14:00] overlaps with Timesheet #2 overtime entry [14/12/2026 08:00 - 14/12/2026 12:00]", check(0, 0, 12, 14));
                Assert.Equal("", check(0, 0, 13, 14));
                // A candidate with Id 7, or with LocalId 1 on the next line, is expected to be
                // taken as the stored entry itself and not compared with it.
                Assert.Equal("", check(7, 0, 9, 10));
                Assert.Equal("", check(0, 1, 9, 10));
                // A stop earlier than the start is read as the next day. 22:00 to 09:00 therefore
                // covers the 08:00 start of the stored entry.
                var overnight = new TimesheetEntry { Start = new DateTime(2026, 12, 13, 22, 0, 0), Stop = new DateTime(2026, 12, 13, 9, 0, 0) };
                Assert.StartsWith("Entry [13/12/2026 22:00 - 14/12/2026 09:00] overlaps", provider.CheckforDuplicates(overnight));
                // An entry without a stop is not checked and gives an empty message.
                Assert.Equal("", provider.CheckforDuplicates(new TimesheetEntry { Start = new DateTime(2026, 12, 14, 9, 0, 0) }));
            }
        }

        [Fact]
        public void BothEmailChecksRefuseABadAddressInAList()
        {
            // Both validators split on commas and judge each trimmed item. They accept dots,
            // underscores, plus signs, hyphens and subdomains, refuse a domain with no dot, and
            // read a trailing comma as an empty address.
            foreach (Func<string, string> validate in new Func<string, string>[] { TimesheetActivity.validateEmail, ServicereportActivity.validateEmail })
            {
                Assert.Equal("", validate("Jan.de_vries@Example.com, b@c.nl"));
                Assert.Equal("", validate("jan-de.vries+cc@mail.example.co.uk, b@c-d.nl"));
                Assert.Equal("Invalid email address: \"b@c\"", validate("a@b.com,b@c"));
                Assert.Equal("Invalid email address: \"\"", validate("a@b.com,"));
            }
            // The two validators differ only on empty input: the timesheet one requires an
            // address, while the service report one accepts none.
            Assert.Equal("No email address was supplied", TimesheetActivity.validateEmail(""));
            Assert.Equal("", ServicereportActivity.validateEmail(""));
        }

        [Fact]
        public void ATimesheetIsEditableUntilSignedOrPendingApproval()
        {
            // A signer of "NULL" counts as unsigned. Any other signer, or a SignedOn value, makes
            // the sheet read-only, and so does a pending status in any letter case. A default
            // sheet is editable.
            Assert.True(new Timesheet { SignedBy = "NULL", Status = "Open" }.Editable);
            Assert.False(new Timesheet { SignedBy = "NULL" }.IsSigned);
            Assert.True(new Timesheet { SignedBy = "manager", Status = "Open" }.IsSigned);
            Assert.False(new Timesheet { SignedBy = "manager", Status = "Open" }.Editable);
            Assert.False(new Timesheet { SignedOn = DateTime.UtcNow, Status = "Open" }.Editable);
            Assert.False(new Timesheet { Status = "PENDING APPROVAL" }.Editable);
            Assert.True(new Timesheet().Editable);
        }

        [Fact]
        public void TheLocalStoreKeepsATimesheetWithItsEntries()
        {
            using (new AppSession())
            {
                var provider = new TimeSheetProvider();
                var sheet = new Timesheet
                {
                    ProjectId = 1,
                    Description = "Pump, 'inlet'",
                    ModifyDate = new DateTime(2026, 12, 14, 9, 30, 45),
                    Status = "Open",
                    Entries = new System.Collections.Generic.List<TimesheetEntry>
                    {
                        new TimesheetEntry { Date = new DateTime(2026, 12, 14), Start = new DateTime(2026, 12, 14, 22, 0, 0), Stop = new DateTime(2026, 12, 15, 2, 0, 0), BreakDuration = 15 }
                    }
                };
                // Stores the sheet together with its entries and returns the new local id.
                int localId = provider.Create(sheet, LocalModelState.LocalyCreated, true);

                var stored = provider.Get(localId, true);

                Assert.Equal(LocalModelState.LocalyCreated, stored.CurrentState);
                // When stored, commas become periods and single quotes become double quotes.
                Assert.Equal("Pump. \"inlet\"", stored.Description);
                // Seconds are dropped, so 09:30:45 comes back as 09:30:00.
                Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), stored.ModifyDate);
                Assert.Null(stored.SignedOn);
                // An unset signer reads back as an empty string, and the sheet still counts as
                // unsigned.
                Assert.Equal("", stored.SignedBy);
                Assert.False(stored.IsSigned);
                var entry = stored.Entries.Single();
                Assert.Equal(localId, entry.LocalTimesheetId);
                Assert.Equal(new DateTime(2026, 12, 15, 2, 0, 0), entry.Stop);
                // The overnight stop stays on the next day. Four hours less a 15-minute break is
                // 225 minutes, which prints as 03:45.
                Assert.Equal("03:45", entry.WorkedDurationString);
                Assert.Equal(0, entry.WaitAndTravelDuration);
                // Creating a sheet that is already stored returns -1.
                Assert.Equal(-1, provider.Create(stored));
            }
        }

        /// <summary>
        /// A stored model with the number types and the nullable bool that no model of the app has yet.
        /// </summary>
        public class Gauge : LocalModel
        {
            /// <summary>
            /// Each property becomes a column of the table that the store builds from this type
            /// below.
            /// </summary>
            public short Level { get; set; }
            public ushort? Count { get; set; }
            public uint Hours { get; set; }
            public float Reading { get; set; }
            public float? Peak { get; set; }
            public ulong Total { get; set; }
            public ulong? Spare { get; set; }
            public decimal? Cost { get; set; }
            public bool? Checked { get; set; }
        }

        [Fact]
        public void TheLocalStoreKeepsEveryNumberTypeAndNullBooleansUnderACommaCulture()
        {
            using (new AppSession())
            {
                var db = DataConnection.Current;
                // createTabel is non-public, so it is reached by reflection to build the Gauge
                // table from the type's properties.
                typeof(DataConnection).GetMethod("createTabel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(db, new object[] { typeof(Gauge) });
                // Runs the given command, then reads the first row back into a new Gauge. The
                // connection is opened and closed inside each call.
                Func<string, Gauge> run = command =>
                {
                    db.openConnection();
                    using (var comm = db.Connection.CreateCommand())
                    {
                        comm.CommandText = command;
                        comm.ExecuteNonQuery();
                        comm.CommandText = "SELECT * FROM [Gauge]";
                        var rdr = comm.ExecuteReader();
                        rdr.Read();
                        var read = new Gauge().ParseFromReader(rdr) as Gauge;
                        db.closeConnection();
                        return read;
                    }
                };
                try
                {
                    // nl-NL writes decimals with a comma, so the round trip shows that fractional
                    // values are stored and read back intact under that culture.
                    CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
                    // Checked stays null on insert, so a null boolean has to be written and read
                    // back.
                    var gauge = new Gauge { Level = 7, Count = 3, Hours = 4000, Reading = 1.5f, Peak = 2.25f, Total = 5, Spare = 6, Cost = 18.5m };
                    var stored = run(gauge.ParseToInsertCommand());
                    Assert.Equal(new object[] { (short)7, (ushort)3, 4000u, 1.5f, 2.25f, 5ul, 6ul, 18.5m }, new object[] { stored.Level, stored.Count, stored.Hours, stored.Reading, stored.Peak, stored.Total, stored.Spare, stored.Cost });

                    stored.Cost = 27.75m;
                    stored.Checked = null;
                    // The update also sets Checked to null, and the new cost must still be read
                    // back.
                    Assert.Equal(27.75m, run(stored.ParseToUpdateCommand()).Cost);
                }
                finally
                {
                    CultureInfo.CurrentCulture = new CultureInfo("en-GB");
                }
            }
        }
    }
}
