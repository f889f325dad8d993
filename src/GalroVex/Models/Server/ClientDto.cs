using System.Collections.Generic;
using SQLiteNetExtensions.Extensions;
using GalroVex.Models.Server;
using GalroVex.Models.Old;
using System.Threading.Tasks;
using GalroVex.Database;

namespace GalroVex.Models.Server
{
	/// <summary>
	/// Client dto.
	/// </summary>
	public class ClientDto : GalroVex.Core.BaseGUIDDto
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GalroVex.Models.Server.ClientDto"/> class.
		/// </summary>
		public ClientDto()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the company identifier.
		/// </summary>
		/// <value>The company identifier.</value>
		public int CompanyId { get; set; }

		/// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public LocationDto Location { get; set; }

		/// <summary>
        /// Gets or sets the contacts.
        /// </summary>
        /// <value>The contacts.</value>
		public List<ContactDto> Contacts { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Saves the client locally.
		/// </summary>
		/// <returns>The locally.</returns>
		/// <param name="companyId">Company identifier.</param>
		public async Task SaveLocallyAsync (int companyId)
		{
			// Builds from the stored row when one already has this Id, which is then replaced.
			var client = await this.ToClient (companyId);

			await DatabaseConnection.Instance.InsertOrReplaceAsync (client);
			// Contacts must not be null here; an empty list saves the client alone. Each contact
			// is converted and stored on its own, with no shared transaction.
			foreach (var item in Contacts) {
				var newContact = await item.ToContact ();

				await DatabaseConnection.Instance.InsertOrReplaceAsync (newContact);
			}
		}

		/// <summary>
		/// Updates the client locally.
		/// </summary>
		/// <returns>The locally.</returns>
		public async Task UpdateLocallyAsync ()
		{
			// The row for this Id must already exist, or the lookup throws before any field is
			// copied.
			var oClient = await DatabaseConnection.Instance.GetWithChildrenAsync<Client> (Id);

			oClient.Id = Id;
			oClient.Name = Name;
			// Takes this object's CompanyId, whereas SaveLocallyAsync uses the companyId argument
			// instead.
			oClient.CompanyId = CompanyId;

			await DatabaseConnection.Instance.UpdateAsync (oClient);
		}

		/// <summary>
		/// Converts to a client.
		/// </summary>
		/// <returns>The client.</returns>
		/// <param name="companyId">Company identifier.</param>
		public async Task<Client> ToClient (int companyId)
		{
			// Looks the row up by Id so that an existing client keeps its other stored fields and
			// only these ones are overwritten.
			var client = await DatabaseConnection.Instance.Table<Client>().Where (l => l.Id == this.Id).FirstOrDefaultAsync ();

			if (client != null) {
				client.Name = Name;
				client.CompanyId = companyId;
				// Location must not be null, because ToLocation is called on it in both branches.
				client.Location = await Location.ToLocation ();
			} else {
				client = new Client {
					Id = Id,
					Name = Name,
					CompanyId = companyId,
					Location = await Location.ToLocation ()
				};
			}

			return client;
		}

		/// <summary>
		/// Froms the client.
		/// </summary>
		/// <returns>The client.</returns>
		/// <param name="client">Client.</param>
		public static ClientDto FromClient (Client client)
		{
			var contacts = new List<ContactDto> ();

			// client.Contacts must already be loaded, for example by a GetWithChildren read, or
			// this loop has nothing to copy.
			foreach (var item in client.Contacts) {
				contacts.Add (new ContactDto {
					Id = item.Id,
					FirstName = item.FirstName,
					LastName = item.LastName,
					Email = item.Email,
					Phone = item.Phone,
					Title = item.Title
				});
			}

			return new ClientDto {
				Id = client.Id,
				Location = LocationDto.FromLocation (client.Location),
				Name = client.Name,
				CompanyId = client.CompanyId.Value,
				Contacts = contacts
			};
		}
	}

	#endregion
}
