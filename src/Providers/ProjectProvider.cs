/*
 * Reads and writes Project rows in the local SQLite database through the inherited connection. It
 * then fills in each loaded project's related data by asking the client, ship, timesheet and
 * service report providers. The read methods close their connection before those related lookups
 * start, and each lookup goes through a fresh provider instance. Create and Update run whatever
 * SQL the model builds for itself.
 */
namespace ServiceTimesheet.App.Native.Providers
{
    using Models;
    using Mono.Data.Sqlite;
    using System.Collections.Generic;

    /// <summary>
    /// Work with local data base
    /// </summary>
    public class ProjectProvider : DataConnection
    {
        /// <summary>
        /// Loads every project, then fetches each one's client by ClientId and its timesheets and
        /// service reports by Id. For N projects that means 3N further provider calls. Ship is
        /// filled only by Get(int).
        /// </summary>
        public List<Project> Get()
        {
            List<Project> projects = new List<Project>();
            openConnection();
            try
            {
                using (SqliteCommand command = Connection.CreateCommand())
                {
                    // Read every project row
                    command.CommandText = "SELECT * FROM [Project]";
                    using SqliteDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            Project project = new Project().ParseFromReader(reader) as Project;
                            projects.Add(project);
                        }
                    }
                }
            }
            finally
            {
                // The finally block closes the connection even when reading throws. It runs before
                // the related lookups below, so those providers start with this connection already
                // closed.
                closeConnection();
            }
            //get all client details
            ClientProvider clientProvider = new ClientProvider();
            foreach (var project in projects)
            {
                project.Client = clientProvider.Get(project.ClientId);
                project.Timesheets = new TimeSheetProvider().GetForProject(project.Id);
                project.ServiceReports = new ServiceReportProvider().GetForProject(project.Id);
            }

            return projects;
        }

        /// <summary>
        /// Looks up one project by server Id, or by LocalId when local is true. For example, Get(5,
        /// true) runs "SELECT * FROM [Project] Where LocalId=5". When no row matches, the empty
        /// Project created first is kept, and the related lookups still run with its default
        /// ClientId, ShipId and Id.
        /// </summary>
        public Project Get(int id, bool local = false)
        {
            Project project = new Project();

            openConnection();

            try
            {
                using (SqliteCommand command = Connection.CreateCommand())
                {
                    command.CommandText = string.Format("SELECT * FROM [Project] Where {0}={1}", local ? "LocalId" : "Id", id);
                    using SqliteDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        // Only the first matching row is read; any further rows with the same key
                        // are ignored.
                        if (reader.Read())
                        {
                            project = new Project().ParseFromReader(reader) as Project;
                        }
                    }
                }
            }
            finally
            {
                closeConnection();
            }

            project.Client = new ClientProvider().Get(project.ClientId);
            project.Ship = new ShipProvider().Get(project.ShipId);
            project.Timesheets = new TimeSheetProvider().GetForProject(project.Id);
            project.ServiceReports = new ServiceReportProvider().GetForProject(project.Id);
            return project;
        }

        /// <summary>
        /// Returns true only when exactly one row was affected, so both zero and several rows count
        /// as failure.
        /// </summary>
        public bool Create(Project model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            openConnection();

            int res = 0;

            using (SqliteCommand command = Connection.CreateCommand())
            {
                command.CommandText = model.ParseToInsertCommand();
                res = command.ExecuteNonQuery();
            }

            closeConnection();
            return res == 1;
        }

        /// <summary>
        /// Same pattern as Create but with the model's update statement; an update that matches no
        /// row returns false.
        /// </summary>
        public bool Update(Project model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            openConnection();

            int res = 0;

            using (SqliteCommand command = Connection.CreateCommand())
            {
                command.CommandText = model.ParseToUpdateCommand();
                res = command.ExecuteNonQuery();
            }

            closeConnection();
            return res == 1;
        }
    }
}
