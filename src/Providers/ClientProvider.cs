/*
 * Reads and writes Client rows in the local SQLite database through the connection it inherits
 * from DataConnection. Each public method opens that connection, runs one command, and closes it
 * again before returning, so no connection stays open between calls. Lookups choose between the Id
 * column and the LocalId column. The write methods set a local state on the model before its own
 * ParseTo methods build the SQL.
 */
using System.Collections.Generic;
using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;

namespace ServiceTimesheet.App.Native.Providers
{
    public class ClientProvider : DataConnection
    {
        public ClientProvider() : base() { }

        /// <summary>
        /// Returns every Client row in table order, or an empty list when the table has none; rows
        /// are not filtered by their local state.
        /// </summary>
        public List<Client> Get()
        {
            var list = new List<Client>();
            var model = new Client();

            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = "SELECT * FROM [Client]";
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    while (rdr.Read())
                    {
                        list.Add(new Client().ParseFromReader(rdr) as Client);
                    }
                }
            }

            closeConnection();
            return list;
        }

        /// <summary>
        /// With local true the id is matched against LocalId, otherwise against Id; for example
        /// Get(4, true) selects where LocalId=4 and returns the first matching row only.
        /// </summary>
        public Client Get(int id, bool local = false)
        {
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = string.Format("SELECT * FROM [Client] Where {0}={1}", local ? "LocalId" : "Id", id);
                using var rdr = comm.ExecuteReader();

                if (rdr.HasRows)
                {
                    if (rdr.Read())
                    {
                        // The connection is closed before returning, as an open reader's lock
                        // would keep other connections from writing; null is returned only when
                        // no row matched.
                        var client = new Client().ParseFromReader(rdr) as Client;
                        closeConnection();
                        return client;
                    }
                }
            }
            closeConnection();
            return null;
        }

        /// <summary>
        /// The state is set on the model before the insert text is built from it; true means
        /// exactly one row was inserted.
        /// </summary>
        public bool Create(Client model, LocalModelState state = LocalModelState.LocalyChanged)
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

        public bool Update(Client model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            int res = 0;
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToUpdateCommand();
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }

        /// <summary>
        /// Passes whether the client already has a nonzero Id to the delete-command builder; true
        /// only when exactly one row was affected.
        /// </summary>
        public bool Delete(Client model, LocalModelState state = LocalModelState.LocalyChanged)
        {
            model.CurrentState = state;
            int res = 0;
            openConnection();
            using (var comm = Connection.CreateCommand())
            {
                comm.CommandText = model.ParseToDeleteCommand(model.Id != 0);
                res = comm.ExecuteNonQuery();
            }
            closeConnection();

            return res == 1;
        }
    }
}
