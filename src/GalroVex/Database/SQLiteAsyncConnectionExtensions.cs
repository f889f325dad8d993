/*
 * Extension methods on an async SQLite connection that save a model row by first querying for a
 * row with the same Id and then updating it when found or inserting it otherwise, answering the
 * key. A GUID-keyed and an int-keyed version do the work; the SavedRow overloads wrap the saved
 * object together with its key turned into a string. The DTO overloads convert cloud objects into
 * local models, by copying fields or through AutoMapper, and then take the same save path. Two
 * lookup helpers read rows by predicate or by primary key.
 */
using System;
using System.Threading.Tasks;
using GalroVex.Models.Old;
using System.Linq;
using System.Threading;
using System.Linq.Expressions;
using AutoMapper;
using GalroVex.Cloud.DTO;

namespace GalroVex.Database
{
    public static class SQLiteAsyncConnectionExtensions
    {
		/// <summary>
		/// The cancellation token reaches only the update or insert call, not the lookup query, so
		/// cancelling cannot stop the lookup.
		/// </summary>
		public async static Task<string> UpdateOrInsertByGUIDAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, T item, CancellationToken cancellationToken = default(CancellationToken))
			where T : BaseGUIDModel, new()
		{

			T compareItem = await conn.Table<T>().Where(r => r.Id == item.Id).FirstOrDefaultAsync();

            if (compareItem != null)
            {
                item.Id = compareItem.Id;
                await conn.UpdateAsync(item, cancellationToken);
                return item.Id;
            }
            else {
                await conn.InsertAsync(item, cancellationToken);
                return item.Id;
            }
            
        }

		public async static Task<int> UpdateOrInsertByIdAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, T item, CancellationToken cancellationToken = default(CancellationToken))
			where T : BaseIdModel, new()
		{
			T compareItem = await conn.Table<T>().Where(r => r.Id == item.Id).FirstOrDefaultAsync();

			if (compareItem != null)
			{
				item.Id = compareItem.Id;
				await conn.UpdateAsync(item, cancellationToken);
				// A null Id comes back as 0, so callers cannot tell a null key from a real key of
				// 0.
				return item.Id ?? 0;
			}
			else
			{
				await conn.InsertAsync(item, cancellationToken);
                return item.Id ?? 0;
            }

		}

		/// <summary>
		/// Saves a row keyed by a GUID and answers it with its key.
		/// </summary>
		public async static Task<SavedRow<T>> UpdateOrInsertByIDAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, T item)
			where T : BaseGUIDModel, new()
		{
			return new SavedRow<T> { Data = item, ID = await conn.UpdateOrInsertByGUIDAsync(item) };
		}

		/// <summary>
		/// The int key is turned into text for SavedRow, so a key of 7 comes back as "7".
		/// </summary>
		public async static Task<SavedRow<TimeClockUser>> UpdateOrInsertByIDAsync(this SQLite.Net.Async.SQLiteAsyncConnection conn, TimeClockUser item)
		{
			return new SavedRow<TimeClockUser> { Data = item, ID = (await conn.UpdateOrInsertByIdAsync(item)).ToString() };
		}

		/// <summary>
		/// Saves an employer's company as a local Company.
		/// </summary>
		public async static Task<SavedRow<Company>> UpdateOrInsertByIDAsync(this SQLite.Net.Async.SQLiteAsyncConnection conn, Cloud.CompanyDTO company)
		{
			// Reusing the stored Company keeps columns this method does not set, such as
			// LocationId; only Name and IsActive are overwritten. The save step below repeats the
			// lookup by Id and then updates this row.
			var item = await conn.FindWithPredicateAsync<Company>(c => c.Id == company.Company.ID) ?? new Company { Id = company.Company.ID };
			item.Name = company.Company.Name;
			item.IsActive = true;
			return new SavedRow<Company> { Data = item, ID = (await conn.UpdateOrInsertByIdAsync(item)).ToString() };
		}

		/// <summary>
		/// Saves a cloud client's own record as a local Client.
		/// </summary>
		public static Task<SavedRow<Client>> UpdateOrInsertByIDAsync(this SQLite.Net.Async.SQLiteAsyncConnection conn, ClientDTO client)
		{
			// Only the nested CompanyClient is saved, through the GUID-keyed generic overload.
			return conn.UpdateOrInsertByIDAsync(client.CompanyClient);
		}

		public static Task<SavedRow<Contact>> UpdateOrInsertByIDAsync(this SQLite.Net.Async.SQLiteAsyncConnection conn, ContactDTO contact)
		{
			// Static Mapper.Map needs AutoMapper to be configured with a ContactDTO to Contact map
			// before this call runs.
			return conn.UpdateOrInsertByIDAsync(Mapper.Map<Contact>(contact));
		}

		public static Task<SavedRow<Location>> UpdateOrInsertByIDAsync(this SQLite.Net.Async.SQLiteAsyncConnection conn, LocationDTO location)
		{
			return conn.UpdateOrInsertByIDAsync(Mapper.Map<Location>(location));
		}

		/// <summary>
		/// The first row that matches, or null.
		/// </summary>
		public static Task<T> FindWithPredicateAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, Expression<Func<T, bool>> predicate)
			where T : new()
		{
			return conn.Table<T>().Where(predicate).FirstOrDefaultAsync();
		}

		/// <summary>
		/// The row with this key; throws when there is none.
		/// </summary>
		public static Task<T> GetByIDAsync<T>(this SQLite.Net.Async.SQLiteAsyncConnection conn, object id)
			where T : new()
		{
			return conn.GetAsync<T>(id);
		}
	}

	/// <summary>
	/// A saved row and its key.
	/// </summary>
	public class SavedRow<T>
	{
		public T Data { get; set; }
		/// <summary>
		/// A string so that GUID keys and int keys converted to decimal text can share one type.
		/// </summary>
		public string ID { get; set; }
	}
}
