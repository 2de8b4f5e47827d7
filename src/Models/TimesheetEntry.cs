using Newtonsoft.Json;
using System;
using System.Globalization;

namespace ServiceTimesheet.App.Native.Models
{
    /// <summary>
    /// One work day for a timesheet; Start and Stop carry the day's date, and minute fields hold
    /// whole minutes.
    /// </summary>
    public class TimesheetEntry : LocalModel
    {
        public int Id { get; set; }

        public int TimesheetId { get; set; }

        public DateTime Date { get; set; }

        public DateTime? Start { get; set; }

        public DateTime? Stop { get; set; }

        public int? BreakDuration { get; set; }

        public int? WaitAndTravelDuration { get; set; }

        public int? TraveledKilometers { get; set; }

        public string CreateDate { get; set; }
        public int CreatedBy { get; set; }

        public DateTime? ModifyDate { get; set; }

        public int? ModifiedBy { get; set; }

        public int WorkType { get; set; }

        public DateTime? OvertimeStart { get; set; }

        public DateTime? OvertimeStop { get; set; }

        /// <summary>
        /// Setting the date moves Start and Stop onto the new day, keeping their hour and minute
        /// and dropping seconds.
        /// </summary>
        public string DateString
        {
            get
            {
                if (Date != null)
                    return Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                else return "";
            }
            set
            {
                var newDate = new DateTime();

                // Parsed in the fixed day-first form the getter writes. An unparseable value
                // leaves newDate at DateTime.MinValue, so Date becomes that value rather than
                // staying unchanged.
                DateTime.TryParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out newDate);

                Date = newDate;

                if (Start.HasValue)
                {
                        Start = new DateTime(newDate.Year, newDate.Month, newDate.Day,
                                Start.Value.Hour, Start.Value.Minute, 0);
                }

                if (Stop.HasValue)
                {
                        Stop = new DateTime(newDate.Year, newDate.Month, newDate.Day,
                                Stop.Value.Hour, Stop.Value.Minute, 0);
                }
            }
        }

        public string StartString
        {
            get {
                if (Start.HasValue)
                    return Start.Value.ToString("HH:mm");
                else return "00:00";
            }

            // Only a five-character "HH:mm" value is applied; anything else, including empty or
            // without a colon, leaves Start untouched.
            set {
                //If the user gives an empty value, don't do anything
                if (value.Length == 5 && value.Contains(":"))
                {
                    //Turn the value into int and set the new date/time
                    int hour = 0; int minute = 0;
                    int.TryParse(value.Split(':')[0], out hour);
                    int.TryParse(value.Split(':')[1], out minute);
                    //If the new Start is greater than the current Stop, add a day
                    Start = Date.AddHours(hour).AddMinutes(minute);
                    // A Stop earlier than the new Start is taken as past midnight and moved to the
                    // next day; one a day or more after it, moved there by an earlier Start, goes
                    // back a day.
                    if (Stop != null && Stop >= Start.Value.AddDays(1))
                        Stop = Stop.Value.AddDays(-1);
                    if (Stop != null && Stop < Start)
                        Stop = Stop.Value.AddDays(1);
                }
            }
        }

        public string StopString
        {
            get {
                if (Stop.HasValue)
                    return Stop.Value.ToString("HH:mm");
                else return "00:00";
            }

            set {
                //If the user gives an empty value, don't do anything
                if (value.Length == 5 && value.Contains(":")) {
                    //Turn the value into int and set the new date/time
                    int hour = 0; int minute = 0;
                    int.TryParse(value.Split(':')[0], out hour);
                    int.TryParse(value.Split(':')[1], out minute);

                    //If the new Start is greater than the current Stop, add a day
                    Stop = Date.AddHours(hour).AddMinutes(minute);
                    if (Stop != null && Stop < Start)
                        Stop = Stop.Value.AddDays(1);
                    
                }
            }
        }


        /// <summary>
        /// Reading this can change Stop, pushing it a day ahead when it lies before Start and a
        /// day back when it lies a day or more after Start. The result is minutes from Start to
        /// Stop minus the break: 08:00 to 17:00 with a 30-minute break gives 510.
        /// </summary>
        public int workedTotal
        {
            get {
                if (Stop.HasValue && Start.HasValue && Stop >= Start.Value.AddDays(1))
                    Stop = Stop.Value.AddDays(-1);
                if (Stop.HasValue && Start.HasValue && Stop < Start)
                    Stop = Stop.Value.AddDays(1);

                if (Stop.HasValue && Start.HasValue)
                {
                    var result = Stop.Value - Start.Value;
                    var calculatedTimeInMinutes = Convert.ToInt32(result.TotalMinutes) - (BreakDuration != null ? BreakDuration.Value : 0);
                    return calculatedTimeInMinutes;
                }
                else
                    return 0;                
            }
        }

        private const int overtimeAfter = 480; //Minutes

        /// <summary>
        /// Overtime on Saturday or Sunday by Start's day is all worked time; on other days it is
        /// the part past 480 minutes, so 510 gives 30. Null when there is nothing over.
        /// </summary>
        public int? OvertimeDuration {
            get {
                try
                {
                    // Return the "workedTotal" amount of overtime if working on weekends
                    if (workedTotal > 0)
                    {
                        if (Start.Value.DayOfWeek == DayOfWeek.Sunday ||
                                            Start.Value.DayOfWeek == DayOfWeek.Saturday)
                            return workedTotal;

                        // Calculate the time worked over the normal amount if working on any other day.
                        // If not over 8 hours, return Null
                        if (workedTotal > overtimeAfter)
                        {
                            return workedTotal - overtimeAfter;
                        }
                    }
                }
                catch (Exception ex) { return null; }

                return null;
            }            
        }

        /// <summary>
        /// Minutes shown as HH:mm, 90 giving "01:30"; hours are not capped at 24.
        /// </summary>
        public string OvertimeDurationString {
            get {
                if (OvertimeDuration != null)

                    // Convert time in minutes to HH:MM format
                    return  ( Convert.ToInt32(OvertimeDuration/60).ToString() ).PadLeft(2, '0') + ":" +
                              ( Convert.ToInt32(OvertimeDuration%60).ToString() ).PadLeft(2, '0');
                else
                    return "00:00";
            }
        }

        public string BreakDurationString
        {
            get {
                if (BreakDuration != null)
                    return Convert.ToInt32(BreakDuration / 60).ToString().PadLeft(2, '0') +
                        ":" + Convert.ToInt32(BreakDuration % 60).ToString().PadLeft(2, '0');
                else return "00:00";
            }

            // A five-character value with a colon is parsed as hours and minutes, "01:15" giving
            // 75; non-numeric parts make int.Parse throw.
            set
            {
                //If the user gives an empty value, don't do anything
                if (value.Length == 5 && value.Contains(":"))
                {
                    var pieces = value.Split(':');
                    BreakDuration = (int.Parse(pieces[0]) * 60) + int.Parse(pieces[1]);
                }
            }
        }

        /// <summary>
        /// Normal hours only: weekends show "00:00" and weekdays are capped at 08:00, the rest
        /// going to OvertimeDurationString.
        /// </summary>
        public string WorkedDurationString
        {
            get
            {
                //Worked
                var calculationResult = new TimeSpan(0, workedTotal, 0);

                if(Start.HasValue)
                {
                    // If on the weekend, return "0", since everything is overtime
                    if ( Start.Value.DayOfWeek == DayOfWeek.Sunday ||
                        Start.Value.DayOfWeek == DayOfWeek.Saturday)
                        return "00:00";

                    // If working normal 8-hour day, capture the normal 8 then break to calculate the overtime
                    // under "OvertimeDurationString"
                    else if (workedTotal > overtimeAfter)
                    {
                        calculationResult = new TimeSpan(0, overtimeAfter, 0);
                        return Convert.ToInt32(Math.Floor(calculationResult.TotalHours)).ToString().PadLeft(2, '0') + ":" +
                             calculationResult.Minutes.ToString().PadLeft(2, '0');
                    }
                }
                return Convert.ToInt32(Math.Floor(calculationResult.TotalHours)).ToString().PadLeft(2, '0') + ":" +
                        calculationResult.Minutes.ToString().PadLeft(2, '0');
            }
        }

        public string WaitAndTravelDurationString
        {
            get {
                // Zero and negative values both show as "00:00".
                if (WaitAndTravelDuration != null && WaitAndTravelDuration > 0)
                {
                    var wtHours = Convert.ToInt32(WaitAndTravelDuration / 60);
                    var wtHoursString = wtHours.ToString().PadLeft(2, '0');

                    var wtMinutes = Convert.ToInt32(WaitAndTravelDuration % 60);
                    var wtMinutesString = wtMinutes.ToString().PadLeft(2, '0');

                    return wtHoursString + ":" + wtMinutesString;
                }
                return "00:00";
            }
            set {
                //If the user gives an empty value, don't do anything
                if (value.Length == 5 && value.Contains(":"))
                {
                    var pieces = value.Split(':');
                    // "00:45" stores 45; non-numeric parts throw from int.Parse.
                    WaitAndTravelDuration = (int.Parse(pieces[0]) * 60) + int.Parse(pieces[1]);
                }
            }
        }

        public int LocalTimesheetId { get; set; }
    }
}
