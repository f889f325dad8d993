using SQLite.Net.Attributes;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Older record for a service a company offers. Its copy constructor keeps the same Id, so the
	/// copy maps to the same primary key.
	/// </summary>
	public class CompanyService : BaseGUIDModel
	{
		public CompanyService ()
		{
			OriginalService = false;
		}

		/// <summary>
		/// Copies every stored field, including Id and IsDirty through the base constructor.
		/// </summary>
		public CompanyService (CompanyService oldService) : base (oldService)
		{
            CompanyId = oldService.CompanyId;
            Name = oldService.Name;
            Description = oldService.Description;
            BasePrice = oldService.BasePrice;
            OriginalService = oldService.OriginalService;
        }

		public int? CompanyId { get; set; }
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }
		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }

        /// <summary>
        /// Gets or sets the base price.
        /// </summary>
        /// <value>The base price.</value>
        public double BasePrice { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GalroVex.Models.Old.CompanyService"/> is an original service for the company.
		/// </summary>
		/// <value><c>true</c> if original service; otherwise, <c>false</c>.</value>
		public bool OriginalService { get; set; }
        
	}
}
