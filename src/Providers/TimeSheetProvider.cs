using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceTimesheet.App.Native.Providers
{
    /// <summary>
    /// Class that provides persistence logic for timesheets
    /// </summary>
    public class TimeSheetProvider : DataConnection
    {
        /// <summary>
        /// Loads every timesheet with its entries; each timesheet's entries are matched by server
        /// id, or by local id when it has no server id yet.
        /// </summary>
        public List<Timesheet> Get()
        {
            List<Timesheet> result = new List<Timesheet>();
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get All timesheets 
                qry.CommandText = "SELECT * FROM [Timesheet]";
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each timsheet create the Timesheet object and add to the results list
                    while (dr.Read())
                    {
                        var ts = new Timesheet().ParseFromReader(dr) as Timesheet;
                        if (ts != null)
                        {
                            // getEntries runs its query on the open connection and does not close
                            // it, so this call has to stay before closeConnection.
                            ts.Entries = getEntries(ts.Id, ts.LocalId);
                            result.Add(ts);
                        }
                    }
                }
            }
            closeConnection();
            return result;
        }
        public List<TimesheetEntry> GetEntries()
        {
            List<TimesheetEntry> result = new List<TimesheetEntry>();
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get all timesheet entries
                qry.CommandText = "SELECT * FROM [TimesheetEntry]";
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each entry create the TimesheetEntry object and add to the results list
                    while (dr.Read())
                    {
                        var te = new TimesheetEntry().ParseFromReader(dr) as TimesheetEntry;
                        if (te != null)
                        {
                            result.Add(te);
                        }
                    }
                }
            }
            closeConnection();
            return result;
        }
        public List<TimesheetPicture> GetPictures()
        {
            List<TimesheetPicture> result = new List<TimesheetPicture>();
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get all timesheet pictures
                qry.CommandText = "SELECT * FROM [TimesheetPicture]";
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each picture create the TimesheetPicture object and add to the results list
                    while (dr.Read())
                    {
                        var te = new TimesheetPicture().ParseFromReader(dr) as TimesheetPicture;
                        if (te != null)
                        {
                            result.Add(te);
                        }
                    }
                }
            }
            closeConnection();
            return result;
        }
        /// <summary>
        /// local picks the LocalId column instead of Id; the result is null when no row matches,
        /// and only the first row is used.
        /// </summary>
        internal TimesheetPicture GetPicture(int id, bool local)
        {
            TimesheetPicture result = null;
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get the picture
                qry.CommandText = string.Format("SELECT * FROM [TimesheetPicture] Where {0}={1}", local ? "LocalId" : "Id", id);
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //Create the TimesheetPicture object from the first row
                    if (dr.Read())
                    {
                        result = new TimesheetPicture().ParseFromReader(dr) as TimesheetPicture;
                    }
                }
            }
            closeConnection();
            return result;
        }
        /// <summary>
        /// As in Get, each timesheet's entries are matched by server id, or by local id when it has
        /// no server id yet.
        /// </summary>
        public List<Timesheet> GetForProject(int projectId)
        {
            List<Timesheet> result = new List<Timesheet>();
            openConnection();

            using (var qry = Connection.CreateCommand())
            {
                //Get all timesheets for the project
                qry.CommandText = string.Format("SELECT * FROM [Timesheet] Where ProjectId={0}", projectId);
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each timesheet create the Timesheet object and add to the results list
                    while (dr.Read())
                    {
                        var ts = new Timesheet().ParseFromReader(dr) as Timesheet;
                        if (ts != null)
                        {
                            ts.Entries = getEntries(ts.Id, ts.LocalId);
                            result.Add(ts);
                        }
                    }
                }
            }
            closeConnection();
            return result;
        }
        /// <summary>
        /// Checks to see if the entry overlaps with other enries in the database
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string CheckforDuplicates(TimesheetEntry entry)
        {
            // Only an entry with both Start and Stop set is checked; any other entry gives an
            // empty string, which means no overlap.
            if(entry?.Stop!=null && entry?.Start!=null)
            {
                // A stop earlier than the start is taken as running past midnight and is moved one
                // day later, e.g. 22:00 to 02:00 becomes 22:00 to 02:00 the next day. This also
                // changes the caller's entry.
                if (entry.Stop.Value < entry.Start.Value)
                    entry.Stop = entry.Stop.Value.AddDays(1);
                var all = getEntries();
                foreach (var c in all)
                {
                    // The entry is not compared with itself, found by Id once saved or by LocalId
                    // before that. Ranges that only touch, where one stops exactly when the other
                    // starts, also count as an overlap because both comparisons use <=.
                    if (
                        (entry.Id > 0 ? (c.Id != entry.Id) : (c.LocalId != entry.LocalId)) &&
                        c.Start <= entry.Stop &&
                        entry.Start <= c.Stop
                        )
                    {
                        // Only the first overlapping entry is reported.
                        return string.Concat("Entry [", entry.Start.Value.ToString("dd/MM/yyyy HH:mm"), " - ", entry.Stop.Value.ToString("dd/MM/yyyy HH:mm"), "] overlaps with Timesheet #",c.TimesheetId, " overtime entry [", c.Start.Value.ToString("dd/MM/yyyy HH:mm"), " - ", c.Stop.Value.ToString("dd/MM/yyyy HH:mm"), "]");
                    }
                }
            }
            return string.Empty;
        }
        internal TimesheetEntry GetEntry(int id, bool local = false)
        {
            TimesheetEntry result = null;
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get the entry
                qry.CommandText = string.Format("SELECT * FROM [TimesheetEntry] Where {0}={1}", local ? "LocalId" : "Id", id);
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    if (dr.Read())
                    {
                        result = new TimesheetEntry().ParseFromReader(dr) as TimesheetEntry;
                    }
                }
            }
            closeConnection();
            return result;
        }
        /// <summary>
        /// A non-zero localId takes priority over id, so a timesheet known only on the device is
        /// found by its LocalId.
        /// </summary>
        public Timesheet Get(int id, int localId)
        {
            var ignoreId = localId != 0;
            return Get(ignoreId ? localId : id, ignoreId);
        }
        /// <summary>
        /// Get a timesheet based on the id, if local specifies that is a local timesheetId
        /// </summary>
        /// <param name="id">Id of the timesheet</param>
        /// <param name="local">True if the id is a local id</param>
        /// <returns></returns>
        public Timesheet Get(int id, bool local = false)
        {
            // Any exception is logged and turned into a null result, so callers cannot tell a
            // failure from a missing timesheet.
            try
            {
                Timesheet result = null;
                openConnection();

                using (var qry = Connection.CreateCommand())
                {
                    //Get the timesheet
                    qry.CommandText = string.Format("SELECT * FROM [Timesheet] Where {0}={1}", local ? "LocalId" : "Id", id);
                    using SqliteDataReader dr = qry.ExecuteReader();
                    if (dr.HasRows)
                    {
                        //Create the Timesheet object from the first row
                        if (dr.Read())
                        {
                            result = new Timesheet().ParseFromReader(dr) as Timesheet;
                            if (result != null)
                            {
                                result.Entries = getEntries(result.Id, result.LocalId);
                            }
                        }
                    }
                    else
                    {
                        closeConnection();
                        return null;
                    }
                }
                closeConnection();
                return result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex, string.Format("TimeSheetProvider.Get(id={0},local={1}", id, local));
                return null;
            }
        }

        /// <summary>
        ///     Get all entries
        /// </summary>
        /// <returns></returns>
        private List<TimesheetEntry> getEntries()
        {
            List<TimesheetEntry> result = new List<TimesheetEntry>();
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                //Get all timesheet entries
                qry.CommandText = "SELECT * FROM [TimesheetEntry]";
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each entry create the TimesheetEntry object and add to the results list
                    while (dr.Read())
                    {
                        var te = new TimesheetEntry().ParseFromReader(dr) as TimesheetEntry;
                        if (te != null)
                        {
                            result.Add(te);
                        }
                    }
                }
            }
            closeConnection();
            return result;
        }

        /// <summary>
        /// Gets all entries for the timesheet with the specified timsheet id
        /// </summary>
        /// <param name="timesheetId"></param>
        /// <param name="localTimesheetId"></param>
        /// <returns></returns>
        private List<TimesheetEntry> getEntries(int timesheetId, int localTimesheetId = 0)
        {
            //Localtimesheetid is used for new timesheets that are local in pout
            var local = timesheetId == 0 && localTimesheetId != 0;
            // With neither id set, no query is run and an empty list is returned.
            if ((local == false && timesheetId == 0))
                return new List<TimesheetEntry>();


            List<TimesheetEntry> result = new List<TimesheetEntry>();
            using (var qry = Connection.CreateCommand())
            {
                string tsId = local ? "LocalTimesheetId" : "TimesheetId";
                //Get all entries for the timesheet
                qry.CommandText =string.Format( "SELECT * FROM [TimesheetEntry] Where {1}={0}", (local ? localTimesheetId : timesheetId), tsId);
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    //For each entry create the TimesheetEntry object and add to the results list
                    while (dr.Read())
                    {
                        var te = new TimesheetEntry().ParseFromReader(dr) as TimesheetEntry;
                        if (te != null)
                        {
                            result.Add(te);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        ///     Create a new timesheet in the database
        /// </summary>
        /// <param name="model">A valid Timesheet object</param>
        /// <returns>new LocalId of the new timesheet</returns>
        /// <remarks>This is the simplified version of the Create method</remarks>
        public int Create(Timesheet model, LocalModelState state = LocalModelState.LocalyChanged, bool saveChildren = true)
        {
            
            // Only a timesheet without a LocalId that does not already exist is inserted;
            // otherwise the result is -1, not a new id.
            if (model.LocalId == 0 && !Exists(model))
            {
                model.CurrentState = state;
                model.CreateDate = DateTime.UtcNow;
                int newId;
                this.Create(model, out newId, state, saveChildren);
                return newId;
            }
            
            return -1;
        }
        /// <summary>
        /// Create a new Timesheet from the specified timesheet model
        /// </summary>
        /// <param name="model">Valid Timesheet object</param>
        /// <param name="localId">Local id of the new timesheet</param>
        /// <returns>true if sucess</returns>
        public bool Create(Timesheet model, out int localId, LocalModelState state = LocalModelState.LocalyChanged, bool saveChildren = true)
        {
            // Overrides any state and create date already on the model.
            model.CurrentState = state;
            model.CreateDate = DateTime.UtcNow;
            int result, entryResult;
            openConnection();
            //Get command to create new Timesheet from the model
            using (var qry = Connection.CreateCommand())
            {
                //Create sqlite command from the model
                try
                {                    
                    qry.CommandText = model.ParseToInsertCommand();
                    result = qry.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    closeConnection();
                    throw ex;
                }
            }
            //Get last inserted rowid (e.g. last LocalId)
            using (var qry = Connection.CreateCommand())
            {
                qry.CommandText = "select last_insert_rowid()";
                // last_insert_rowid returns a long in SQLite; it is cast to int to become the
                // model's LocalId, which the child entries need before they are inserted.
                long id = (long)qry.ExecuteScalar();
                model.LocalId = (int)id;
                localId = model.LocalId;
            }
            //Add children if available and has been saved already
            if (result == 1 && model.Entries != null && saveChildren)
            {
                foreach (var entry in model.Entries)
                {
                    entry.LocalTimesheetId = model.LocalId;
                    entry.CurrentState = state;          
                    //Save each entry
                    if (entry != null)
                    {
                        using (var qry = Connection.CreateCommand())
                        {
                            //Create sqlite command from the model
                            qry.CommandText = entry.ParseToInsertCommand();
                            entryResult = qry.ExecuteNonQuery();
                        }
                    }
                }
            }
            closeConnection();
            return result == 1;
        }

        /// <summary>
        ///     saves a timsheet entry
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Create(TimesheetEntry model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            if (model.LocalTimesheetId == 0)
                throw new InvalidOperationException("model.LocalTimesheetId can not be null!");
            openConnection();

            int result;
            using (var qry = Connection.CreateCommand())
            {
                //Create sqlite command from the model
                qry.CommandText = model.ParseToInsertCommand();
                result = qry.ExecuteNonQuery();
            }
            closeConnection();
            return result == 1;
        }

        /// <summary>
        ///     Saves a timesheet picture
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Create(TimesheetPicture model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            openConnection();
            int result;
            using (var qry = Connection.CreateCommand())
            {
                //Create sqlite command from the model
                qry.CommandText = model.ParseToInsertCommand();
                result = qry.ExecuteNonQuery();
            }
            closeConnection();
            return result == 1;
        }

        /// <summary>
        ///     updates an existing timesheet, including children
        /// </summary>
        /// <returns></returns>
        public bool Update(Timesheet timesheet, LocalModelState state = LocalModelState.LocalyChanged, bool excludeChildren=false)
        {
            SqliteTransaction transaction = null;
            try
            {
                timesheet.CurrentState = state;
                openConnection();
                transaction = Connection.BeginTransaction();
                int result;

                using (var command = Connection.CreateCommand())
                {
                    //Create sqlite command from the model
                    command.CommandText = timesheet.ParseToUpdateCommand();
                    result = command.ExecuteNonQuery();
                }

                //Add children if available and has been saved already
                if (result == 1 && timesheet.Entries != null && !excludeChildren)
                {
                    foreach (var entry in timesheet.Entries)
                    {
                        //Save each entry
                        if (entry.LocalTimesheetId == 0)
                            entry.LocalTimesheetId = timesheet.LocalId;

                        using (var command = Connection.CreateCommand())
                        {
                            //Create sqlite command from the model
                            command.CommandText = entry.ParseToUpdateCommand();
                            command.ExecuteNonQuery();
                        }
                    }
                }

                //Add children if available and has been saved already
                if (result == 1 && timesheet.Pictures != null && !excludeChildren)
                {
                    foreach (var pic in timesheet.Pictures)
                    {
                        //Save each picture
                        if (pic.LocalTimesheetId == 0)
                            pic.LocalTimesheetId = timesheet.LocalId;

                        using (var command = Connection.CreateCommand())
                        {
                            //Create sqlite command from the model
                            command.CommandText = pic.ParseToUpdateCommand();
                            command.ExecuteNonQuery();
                        }
                    }
                }

                transaction.Commit();
                closeConnection();

                return result == 1;
            }
            catch (Exception ex)
            {
                transaction?.Rollback();
                closeConnection();
                System.Diagnostics.Debug.Write(ex.Message, "Timesheet provider Update(Timesheet timesheet, LocalModelState state = LocalModelState.LocalyChanged) 345");
                return false;
            }
        }

        /// <summary>
        ///     updates the timesheet entry
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool Update(TimesheetEntry model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            openConnection();
            int result;
            using (var qry = Connection.CreateCommand())
            {
                //Create sqlite command from the model
                qry.CommandText = model.ParseToUpdateCommand();
                result = qry.ExecuteNonQuery();
            }
            closeConnection();
            return result == 1;
        }
        /// <summary>
        /// Updates a picture
        /// </summary>
        /// <param name="model"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public bool Update(TimesheetPicture model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;

            openConnection();
            int result;
            using (var qry = Connection.CreateCommand())
            {
                //Create sqlite command from the model
                qry.CommandText = model.ParseToUpdateCommand();
                result = qry.ExecuteNonQuery();
            }
            closeConnection();
            return result == 1;
        }

        /// <summary>
        ///     Deletes a timsheet from the database
        /// </summary>
        /// <param name="timesheet"></param>
        /// <returns></returns>
        public bool Delete(Timesheet timesheet)
        {
            openConnection();
            int result;
            using (var command = Connection.CreateCommand())
            {
                //Create sql command
                command.CommandText = timesheet.ParseToDeleteCommand(timesheet.Id == 0);
                result = command.ExecuteNonQuery();

            }
            closeConnection();
            return result == 1;
        }
        public bool Delete(TimesheetPicture picture)
        {
            openConnection();
            int result;
            using (var command = Connection.CreateCommand())
            {
                //Create sql command
                command.CommandText = picture.ParseToDeleteCommand(picture.Id == 0);
                result = command.ExecuteNonQuery();

            }
            closeConnection();
            return result == 1;
        }



    }
}
