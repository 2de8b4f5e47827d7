/*
 * Reads ships and their engines from SQLite through the connection inherited from DataConnection.
 * Get loads one ship row by id, then runs a second query on the same open connection to attach
 * that ship's engines. It closes the connection only after both queries. GetForShip returns an
 * engine list that always starts with two placeholder entries, followed by the ship's engines when
 * the id is nonzero.
 */
using Mono.Data.Sqlite;
using ServiceTimesheet.App.Native.Models;
using System.Collections.Generic;
using System.Linq;

namespace ServiceTimesheet.App.Native.Providers
{
    public class ShipProvider : DataConnection
    {
        internal Ship Get(int? shipId)
        {
            Ship result = null;
            // A null id returns null before any connection is opened.
            if (!shipId.HasValue)
                return null;

            openConnection();

            using (var qry = Connection.CreateCommand())
            {
                qry.CommandText = "SELECT * FROM [SHIP] WHERE ID=" + shipId.Value;
                using SqliteDataReader dr = qry.ExecuteReader();
                if (dr.Read())
                {
                    // Only the first matching row is used; when none match, result stays null and
                    // the engine query is skipped.
                    result = new Ship().ParseFromReader(dr) as Ship;
                }
            }

            if (result != null)
            {
                using (var qry = Connection.CreateCommand())
                {
                    // A fresh list is assigned, so a ship with no engine rows gets an empty list
                    // rather than null.
                    result.Engines = new List<Engine>();
                    qry.CommandText = "SELECT * FROM [Engine] WHERE ShipId=" + shipId.Value;
                    using SqliteDataReader dr = qry.ExecuteReader();
                    //Act on each entry
                    while (dr.Read())
                    {
                        // A row whose Id is already in the list is skipped, so each engine id
                        // appears once.
                        var engine = new Engine().ParseFromReader(dr) as Engine;
                        //Add only if this ship does not contain
                        if (!result.Engines.Any(m => m.Id == engine.Id))
                        {
                            result.Engines.Add(engine);
                        }
                    }
                }
                
            }

            // The close comes here rather than inside the using blocks because both queries share
            // one open connection.
            closeConnection();
            return result;
        }

        internal List<Engine> GetForShip(int shipId)
        {
            List<Engine> result = new List<Engine>() { 
                new Engine(){Name="Other", EngineType="Other", SerialNumber=""},
                new Engine(){Name="Unkown", EngineType="Unkown", SerialNumber="" },
            };

            // A zero id skips the database and returns only the two placeholders, e.g.
            // GetForShip(0) gives a list of two.
            if (shipId == 0)
                return result;

            openConnection();
            using (var qry = Connection.CreateCommand())
            {
                qry.CommandText = "SELECT * FROM [Engine] WHERE ShipId = " + shipId;
                using SqliteDataReader dr = qry.ExecuteReader();
                //Act on each entry
                while (dr.Read())
                {
                    var engine = new Engine().ParseFromReader(dr) as Engine;
                    //Add only if this ship does not contain
                    if (!result.Any(m => m.Id == engine.Id))
                        result.Add(engine);
                }
            }
            closeConnection();
            return result;
        }
    }
}
