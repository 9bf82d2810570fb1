/*
 * Wraps a SQLite connection that creates the four tables. Static generic helpers read and write
 * any IBusinessEntity on the one shared IxvaZoDatabase.me, and the lookup and write helpers lock
 * that shared connection so that calls from the update thread and from the screens don't
 * interleave. The tables exist only after InitializeDatabase has run.
 */
using System.Collections.Generic;
using System.Linq;
using IxvaZo.BL;
using IxvaZo.BL.Contracts;
using SQLite;

namespace IxvaZo.DL
{
    /// <summary>
    /// The SQLite connection and the generic reads and writes over the shared IxvaZoDatabase.me.
    /// </summary>
    public class Database : SQLiteConnection
    {
        public Database(string path) : base(path)
        {
        }

        public void InitializeDatabase()
        {
            CreateTable<FishArea>();
            CreateTable<Poi>();
            CreateTable<PoiGroup>();
            CreateTable<FishingSpot>();
        }

        public static IEnumerable<T> GetItems<T>() where T : IBusinessEntity, new()
        {
            // Returns the table query itself, which is lazy: rows are read only when the caller
            // enumerates it.
            return IxvaZoDatabase.me.Table<T>();
        }

        public static T GetItem<T>(string id) where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                return IxvaZoDatabase.me.Find<T>(id);
            }
        }

        public static string SaveItem<T>(T item) where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                // Replaces on the primary key, so saving an existing Id overwrites that row.
                // typeof(T) picks which table's mapping is used.
                IxvaZoDatabase.me.InsertOrReplace(item, typeof(T));
                return item.Id;
            }
        }

        public static void SaveItems<T>(IEnumerable<T> items) where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                // The whole batch is one transaction, so an exception partway rolls back every row
                // of the batch.
                IxvaZoDatabase.me.RunInTransaction(() =>
                {
                    foreach (var item in items)
                        IxvaZoDatabase.me.InsertOrReplace(item, typeof(T));
                });
            }
        }

        public static int DeleteItem<T>(string id) where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                // Returns the number of rows deleted, 0 when no row has that id.
                return IxvaZoDatabase.me.Delete<T>(id);
            }
        }

        public static void ClearTable<T>() where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                IxvaZoDatabase.me.DeleteAll<T>();
            }
        }

        public static int CountTable<T>() where T : IBusinessEntity, new()
        {
            lock (IxvaZoDatabase.me)
            {
                return IxvaZoDatabase.me.Table<T>().Count();
            }
        }
    }
}
