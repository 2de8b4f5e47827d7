/*
 * Loads and saves service reports and their materials and pictures in the local SQLite database.
 * Reads open the inherited connection and parse each report row. They then fetch child materials
 * and pictures on that same still-open connection, choosing between server and local report ids.
 * The single-report read also pulls its timesheet and project from their own providers. Writes set
 * a local state before the model builds its own SQL, and report updates also set a UTC modify
 * date; children marked locally deleted are left out when loaded for a report.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;

namespace ServiceTimesheet.App.Native.Providers
{
    public class ServiceReportProvider : DataConnection
    {
        public ServiceReportProvider() : base() { }

        /// <summary>
        /// Fills pictures and materials for each report while the outer reader is still open on the
        /// same connection; timesheet and project stay unset here. Rows that don't parse into a
        /// report are skipped.
        /// </summary>
        public List<ServiceReport> Get()
        {
            List<ServiceReport> result = new List<ServiceReport>();
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = "SELECT * FROM [ServiceReport]";
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        var current = new ServiceReport().ParseFromReader(rdr) as ServiceReport;
                        if (current == null)
                            continue;
                        current.TimesheetPicture = getPictures(current.Id, current.LocalId);
                        current.Materials = getMaterialsForReport(current.Id, current.LocalId);

                        result.Add(current);
                    }
                }
            }

            closeConnection();
            return result;
        }
        /// <summary>
        /// Returns null when no row matches the chosen id column; otherwise the report comes back
        /// with its timesheet, project, pictures and materials attached.
        /// </summary>
        public ServiceReport Get(int id, bool local = false)
        {
            var result = new ServiceReport();
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = string.Format("SELECT * FROM [ServiceReport] Where {0}={1}", local ? "LocalId" : "Id", id);
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    if (rdr.Read())
                    {
                        result = new ServiceReport().ParseFromReader(rdr) as ServiceReport;
                    }
                }
                else
                {
                    closeConnection();
                    return null;
                }
            }


            // A report without a server timesheet id (0 or null) is looked up by its local
            // timesheet id.
            result.Timesheet = (new TimeSheetProvider()).Get(result.TimesheetId.GetValueOrDefault() > 0 ? result.TimesheetId.Value : result.TimesheetLocalId, result.TimesheetId.GetValueOrDefault() == 0);
            // The project is always looked up by its Id, never by a local id.
            result.Project = (new ProjectProvider()).Get(result.ProjectId, false);

            result.TimesheetPicture = getPictures(result.Id, result.LocalId);

            result.Materials = getMaterialsForReport(result.Id, result.LocalId);
            closeConnection();
            return result;
        }

        /// <summary>
        /// Needs the connection already open, since it neither opens nor closes it. A nonzero
        /// reportId takes priority: reportId 12 queries ServiceReportId = 12 whatever the local id,
        /// while reportId 0 with localReportId 5 queries ServiceReportLocalId = 5.
        /// </summary>
        List<Materials> getMaterialsForReport(int reportId, int localReportId = 0)
        {
            bool localMaterials = reportId == 0 && localReportId != 0;

            // Returns an empty list when neither id is set.
            if (localMaterials == false && (reportId == 0))
                return new List<Materials>();
            var materials = new List<Materials>();
            string reportField = localMaterials ? "ServiceReportLocalId" : "ServiceReportId";

            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = string.Format("SELECT * FROM [Materials] WHERE {1} = {0}", localMaterials ? localReportId : reportId, reportField);
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        var current = new Materials().ParseFromReader(rdr) as Materials;
                        if (current == null)
                            continue;

                        // Rows marked locally deleted are left out of the result.
                        if (current.CurrentState != LocalModelState.LocalyDeleted)
                            materials.Add(current);
                    }
                }
            }
            return materials;
        }

        /// <summary>
        /// Works like getMaterialsForReport, but here the local link column is LocalServiceReportId
        /// rather than ServiceReportLocalId.
        /// </summary>
        List<TimesheetPicture> getPictures(int reportId, int localReportId = 0)
        {
            bool localPictures = reportId == 0 && localReportId != 0;

            if (localPictures == false && (reportId == 0))
                return new List<TimesheetPicture>();
            var pictures = new List<TimesheetPicture>();
            string reportField = localPictures ? "LocalServiceReportId" : "ServiceReportId";
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = string.Format("SELECT * FROM [TimesheetPicture] Where {1}={0}", localPictures ? localReportId : reportId, reportField);
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        var current = new TimesheetPicture().ParseFromReader(rdr) as TimesheetPicture;
                        if (current == null)
                            continue;

                        if (current.CurrentState != LocalModelState.LocalyDeleted)
                            pictures.Add(current);

                    }
                }
            }
            return pictures;
        }

        /// <summary>
        /// By default the value is matched against LocalId, and with local false against Id. Only
        /// the first matching row is returned, or null when there is none.
        /// </summary>
        internal Materials GetMaterials(int materialsLocalId, bool local = true)
        {
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = string.Format("SELECT * FROM [Materials] where {1}={0}", materialsLocalId, local ? "LocalId" : "Id");
                using var rdr = comm.ExecuteReader();

                if (rdr.Read())
                {
                    // Closed before returning, so the open reader's lock is released.
                    var material = new Materials().ParseFromReader(rdr) as Materials;
                    closeConnection();
                    return material;
                }
            }
            closeConnection();
            return null;
        }

        /// <summary>
        /// Returns bare reports: no children are attached, and rows in any local state are
        /// included.
        /// </summary>
        public List<ServiceReport> GetForProject(int projectId)
        {
            List<ServiceReport> result = new List<ServiceReport>();
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = @"SELECT * FROM [ServiceReport] Where [ProjectId]=" + projectId;
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        var current = new ServiceReport().ParseFromReader(rdr) as ServiceReport;
                        if (current != null)
                            result.Add(current);
                    }
                }
            }
            closeConnection();
            return result;
        }

        /// <summary>
        /// Refuses a model that already has a LocalId above zero, returning false with localId set
        /// to that value; otherwise it inserts the model and reads back the new row id.
        /// </summary>
        public bool Create(ServiceReport model, out int localId, LocalModelState state = LocalModelState.LocalyCreated)
        {
            localId = model.LocalId;
            if (model.LocalId > 0)
                return false;
            model.CurrentState = state;

            openConnection();
            int res;
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToInsertCommand();
                res = comm.ExecuteNonQuery();
            }
            using (var comm = Connection.CreateCommand())
            {
                // last_insert_rowid is tracked per connection, so it must run on this same
                // connection before it is closed.
                comm.CommandText = "select last_insert_rowid()";
                // SQLite returns the row id as a 64-bit integer, which is narrowed to int here.
                var id = (long)comm.ExecuteScalar();
                model.LocalId = (int)id;
                localId = model.LocalId;
            }
            closeConnection();

            return res == 1;
        }

        /// <summary>
        /// The state and a UTC modify date are set on the model before its update command is built;
        /// true means exactly one row changed.
        /// </summary>
        public bool Update(ServiceReport model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            model.ModifyDate = DateTime.UtcNow;

            openConnection();
            int res;
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToUpdateCommand();
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }

        /// <summary>
        /// Unlike the report Create, this does not read back the new row id, and the default state
        /// is LocalyChanged.
        /// </summary>
        public bool Create(Materials model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            openConnection();
            int res;
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToInsertCommand();
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }

        public bool Update(Materials model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            model.ModifyDate = DateTime.UtcNow;
            openConnection();
            int res;
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToUpdateCommand();
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }

        /// <summary>
        /// Leaves the model's state unchanged and passes false to the delete-command builder; true
        /// only when one row was affected.
        /// </summary>
        public bool Delete(ServiceReport model)
        {
            openConnection();
            int res;
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToDeleteCommand(false);
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }

        /// <summary>
        /// Returns every materials row, including those marked locally deleted, with no filtering
        /// by report.
        /// </summary>
        internal List<Materials> GetMaterials()
        {
            List<Materials> materials = new List<Materials>();
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = "SELECT * FROM [Materials]";
                using var rdr = comm.ExecuteReader();


                while (rdr.Read())
                {
                    var current = new Materials().ParseFromReader(rdr) as Materials;
                    if (current != null)
                        materials.Add(current);
                }
            }
            closeConnection();
            return materials;
        }
    }
}
