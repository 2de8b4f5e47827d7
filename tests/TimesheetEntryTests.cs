/*
 * Checks how a timesheet entry turns start, stop and break strings into worked, overtime and break
 * minutes and their hh:mm strings. It covers a weekday past eight hours, a stop that runs past
 * midnight, a weekend day and the parsing of duration strings, including a negative one.
 */
using System;
using ServiceTimesheet.App.Native.Models;
using Xunit;

namespace ServiceTimesheet.Tests
{
    public class TimesheetEntryTests
    {
        /// <summary>
        /// Date is set in the initializer, before the two time strings, so both times are placed on
        /// that day; the start and stop are then applied in that order.
        /// </summary>
        static TimesheetEntry Entry(string date, string start, string stop, int breakMinutes = 0)
        {
            var entry = new TimesheetEntry { Date = DateTime.Parse(date), BreakDuration = breakMinutes };
            entry.StartString = start;
            entry.StopString = stop;
            return entry;
        }

        [Fact]
        public void WeekdayHoursPastEightAreOvertimeAndTheBreakIsNotWorked()
        {
            // 08:00 to 17:30 is 570 minutes, less the 30-minute break, which gives 540 minutes:
            // the first 480 count as worked and the other 60 as overtime.
            var entry = Entry("2026-12-14", "08:00", "17:30", 30);

            Assert.Equal(540, entry.workedTotal);
            Assert.Equal("08:00", entry.WorkedDurationString);
            Assert.Equal(60, entry.OvertimeDuration);
            Assert.Equal("01:00", entry.OvertimeDurationString);
            Assert.Equal("00:30", entry.BreakDurationString);
        }

        [Fact]
        public void AStopBeforeTheStartRunsPastMidnight()
        {
            var entry = Entry("2026-12-14", "22:00", "02:00");

            Assert.Equal(new DateTime(2026, 12, 15, 2, 0, 0), entry.Stop);
            Assert.Equal("04:00", entry.WorkedDurationString);
            // Four hours stays under the weekday limit, so overtime is null rather than zero, yet
            // its string still reads 00:00.
            Assert.Null(entry.OvertimeDuration);
            Assert.Equal("00:00", entry.OvertimeDurationString);

            // A 01:00 start is before the 02:00 stop, so the stop moves back onto the entry's own
            // day.
            entry.StartString = "01:00";
            Assert.Equal(new DateTime(2026, 12, 14, 2, 0, 0), entry.Stop);
        }

        [Fact]
        public void WeekendHoursAreAllOvertime()
        {
            // This date is a Saturday. 09:00 to 12:15 is 195 minutes, and all of it is reported as
            // overtime, with none as worked.
            var entry = Entry("2026-12-12", "09:00", "12:15");

            Assert.Equal("00:00", entry.WorkedDurationString);
            Assert.Equal("03:15", entry.OvertimeDurationString);
        }

        [Fact]
        public void DurationStringsParseHoursAndMinutes()
        {
            var entry = new TimesheetEntry { BreakDurationString = "01:15", WaitAndTravelDurationString = "00:45" };

            Assert.Equal(75, entry.BreakDuration);
            Assert.Equal(45, entry.WaitAndTravelDuration);
            Assert.Equal("00:45", entry.WaitAndTravelDurationString);
            // A negative duration prints as 00:00 rather than with a minus sign.
            Assert.Equal("00:00", new TimesheetEntry { WaitAndTravelDuration = -5 }.WaitAndTravelDurationString);
        }
    }
}
