/*
 * Supplies generic read, save and delete helpers over the shared async SQLite connection held by
 * DeliveryPlusDB, for any model implementing IDBModel.
 */
using DeliveryPlus.Core.DBServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DeliveryPlus.Core.DBServices.Tables
{
    public abstract class DBTable
    {
        public async Task<IEnumerable<T>> GetItemsAsync<T>() where T : class, IDBModel, new()
        {
            return await DeliveryPlusDB.Connection.Table<T>().ToListAsync();
        }

        public virtual async Task<T> GetItemAsync<T>(int Id) where T : class, IDBModel, new()
        {
            // FirstOrDefaultAsync yields null when no row has that ID.
            return await DeliveryPlusDB.Connection.Table<T>().Where(x => x.ID == Id).FirstOrDefaultAsync();
        }

        public virtual async Task<long> SaveItemAsync<T>(T item) where T : IDBModel
        {
            long retVal = 0;

            // An ID of zero marks a row not yet inserted. Any other ID updates in place and
            // returns that ID, while an insert returns the result of InsertAsync rather than
            // item.ID.
            if (item.ID != 0)
            {
                await DeliveryPlusDB.Connection.UpdateAsync(item);
                retVal = item.ID;
            }
            else
            {
                retVal = await DeliveryPlusDB.Connection.InsertAsync(item);
            }

            return retVal;
        }

        public virtual async Task<int> DeleteItemAsync<T>(int id) where T : class, IDBModel, new()
        {
            // Deletes by primary key through a new instance that carries only the ID.
            return await DeliveryPlusDB.Connection.DeleteAsync(new T
            {
                ID = id
            });
        }
    }
}
