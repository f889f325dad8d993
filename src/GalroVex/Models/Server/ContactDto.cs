using SQLiteNetExtensions.Extensions;
using GalroVex.Models.Server;
using GalroVex.Models.Old;
using System.Threading.Tasks;
using GalroVex.Database;

namespace GalroVex.Models.Server
{
	public class ContactDto
	{
		#region Constructors

		public ContactDto ()
		{
		}

		#endregion

		#region Properties

		/// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; set; }

		/// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }

		/// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; set; }

		/// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

		/// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

		/// <summary>
        /// Gets or sets the phone.
        /// </summary>
        /// <value>The phone.</value>
        public string Phone { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Saves the locally asynchronous.
		/// </summary>
		/// <returns>The locally asynchronous.</returns>
		/// <param name="companyId">Company identifier.</param>
		public async Task SaveLocallyAsync (int companyId)
		{
			// Reuses an existing row with the same Id when there is one, so the replace below
			// overwrites it.
			var contact = await this.ToContact ();
			// Clears the dirty flag because this data has just come from the server rather than
			// from a local edit.
			contact.IsDirty = false;
			// Insert-or-replace makes saving the same Id twice update one row instead of adding a
			// duplicate. The companyId argument is not used.
			await DatabaseConnection.Instance.InsertOrReplaceAsync (contact);
		}

		/// <summary>
		/// Updates the locally asynchronous.
		/// </summary>
		/// <returns>The locally asynchronous.</returns>
		public async Task UpdateLocallyAsync ()
		{
			// The contact with this Id must already be stored, otherwise the lookup throws.
			var contact = await DatabaseConnection.Instance.GetWithChildrenAsync<Contact> (Id);
			contact.Id = Id;
			contact.FirstName = FirstName;
			contact.LastName = LastName;
			contact.Title = Title;
			contact.Email = Email;
			contact.Phone = Phone;

			await DatabaseConnection.Instance.UpdateAsync (contact);
		}

		/// <summary>
		/// Converts to a contact.
		/// </summary>
		/// <returns>The contact.</returns>
		public async Task<Contact> ToContact ()
		{
			// An existing row keeps any fields not copied below; only the six transfer fields are
			// refreshed.
			var contact = await DatabaseConnection.Instance.Table<Contact> ().Where (l => l.Id == this.Id).FirstOrDefaultAsync ();

			if (contact != null) {
				contact.FirstName = FirstName;
				contact.LastName = LastName;
				contact.Title = Title;
				contact.Email = Email;
				contact.Phone = Phone;
			} else {
				contact = new Contact {
					Id = Id,
					FirstName = FirstName,
					LastName = LastName,
					Title = Title,
					Email = Email,
					Phone = Phone
				};
			}

			return contact;
		}

		/// <summary>
		/// Froms the contact.
		/// </summary>
		/// <returns>The contact dto.</returns>
		/// <param name="contact">Contact.</param>
		public static ContactDto FromContact (Contact contact)
		{
			// Copies the plain fields only, so the result carries no reference back to the stored
			// row.
			return new ContactDto {
				Id = contact.Id,
				FirstName = contact.FirstName,
				LastName = contact.LastName,
				Title = contact.Title,
				Email = contact.Email,
				Phone = contact.Phone
			};
		}

		#endregion

	}
}
