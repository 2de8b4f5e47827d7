/*
 * Stores and reads User rows in SQLite through the DataConnection base. CreateOrUpdate looks the
 * user up by UserName, inserts when no row matches, and updates otherwise. Get closes its
 * connection before create or update opens it again, so each step runs in its own open/close
 * cycle. Insert and update SQL come from the User model. Each returns true only when exactly one
 * row is affected, and a finally block closes the connection even on an early return or exception.
 * Get with no name returns whichever single row the table yields first.
 */
using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;
using System;

namespace ServiceTimesheet.App.Native.Providers
{
    public class UserProvider : DataConnection
    {
        /// <summary>
        /// The existence check matches only on UserName, so a user whose name changed is inserted
        /// as a new row instead of updating the old one.
        /// </summary>
        public bool CreateOrUpdate(User user)
        {
            var existing = this.Get(user.UserName);
            if (existing == null)
            {
                return create(user);
            }
            else
            {
                return update(user);
            }
        }
        internal bool create(User user)
        {

            openConnection();
            //Create new user with default settings values

            try
            {
                using (var qry = Connection.CreateCommand())
                {
                    qry.CommandText = user.ParseToInsertCommand();
                    int result = qry.ExecuteNonQuery();
                    // The executed SQL text is written to the console on every insert.
                    Console.WriteLine("\tExecuted " + qry.CommandText);
                    // Any affected count other than one, including zero, yields false, and the
                    // finally block still closes the connection.
                    if (result != 1)
                        return false;
                }
            }
            finally
            {
                closeConnection();
            }
            return true;
        }

        internal bool update(User user)
        {
            openConnection();
            //Update the existing user

            try
            {
                using (var qry = Connection.CreateCommand())
                {
                    qry.CommandText = user.ParseToUpdateCommand();
                    int result = qry.ExecuteNonQuery();
                    Console.WriteLine("\tExecuted " + qry.CommandText);
                    // The result rule matches create: only exactly one updated row counts as
                    // success.
                    if (result != 1)
                        return false;
                }
            }
            finally
            {
                closeConnection();
            }
            return true;
        }

        public User Get(string UserName)
        {
            User result = null;
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                qry.CommandText = "SELECT * FROM [User] where UserName=@userName";
                // A null name is bound as an empty string, so it matches only rows whose UserName
                // is empty.
                qry.Parameters.AddWithValue("@userName", UserName ?? string.Empty);
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    if (dr.Read())
                    {
                        // Only the first matching row is parsed, and any later rows with the same
                        // name are ignored.
                        result = new User().ParseFromReader(dr) as User;
                    }
                }
            }
            closeConnection();
            return result;
        }
        public User Get()
        {
            User result = null;
            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                // LIMIT 1 has no ORDER BY, so SQLite decides which row comes back when several
                // exist.
                qry.CommandText = "SELECT * FROM [User] LIMIT 1";
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.HasRows)
                {
                    if (dr.Read())
                    {
                        result = new User().ParseFromReader(dr) as User;
                    }
                }
            }
            closeConnection();
            return result;
        }

        /// <summary>
        /// RebuildDb is passed straight to the DataConnection constructor.
        /// </summary>
        public UserProvider(bool RebuildDb = false) : base(RebuildDb)
        {

        }
    }
}
