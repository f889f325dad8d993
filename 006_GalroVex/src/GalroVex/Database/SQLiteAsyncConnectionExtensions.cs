using System;
using System.Threading.Tasks;
using GalroVex.Models.Old;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;

namespace GalroVex.Database
{
    public static class SQLiteAsyncConnectionExtensions
    {
		/// <summary>
		/// Updates when a row with the same GUID exists, otherwise inserts; returns the key.
		/// </summary>
		public async static Task<string> UpdateOrInsertByGUIDAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, T item, CancellationToken cancellationToken = default(CancellationToken))
			where T : BaseGUIDModel, new()
		{

			T compareItem = await conn.Table<T>().Where(r => r.Id == item.Id).FirstOrDefaultAsync();

            if (compareItem != null)
            {
                // The key is unchanged here, since the match was found by that same key.
                item.Id = compareItem.Id;
                await conn.UpdateAsync(item, cancellationToken);
                return item.Id;
            }
            else {
                // Insert keeps item.Id as set, so the caller must supply the GUID beforehand.
                await conn.InsertAsync(item, cancellationToken);
                return item.Id;
            }
            
        }

		/// <summary>
		/// Same pattern for integer keys; a null Id never matches a stored row, so it inserts.
		/// </summary>
		public async static Task<int> UpdateOrInsertByIdAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, T item, CancellationToken cancellationToken = default(CancellationToken))
			where T : BaseIdModel, new()
		{
			T compareItem = await conn.Table<T>().Where(r => r.Id == item.Id).FirstOrDefaultAsync();

			if (compareItem != null)
			{
				item.Id = compareItem.Id;
				await conn.UpdateAsync(item, cancellationToken);
				// Returns 0 when the key is still null after saving.
				return item.Id ?? 0;
			}
			else
			{
				await conn.InsertAsync(item, cancellationToken);
                return item.Id ?? 0;
            }

		}
	}
}
