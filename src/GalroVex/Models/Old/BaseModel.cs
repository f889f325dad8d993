using SQLite.Net.Attributes;

namespace GalroVex.Models.Old
{
	/// <summary>
	/// Base for records keyed by a string identifier, such as those built by GUID.
	/// </summary>
	public class BaseGUIDModel
	{
		public BaseGUIDModel()
		{
		}

		/// <summary>
		/// Copying Id keeps the record's identity. Copying IsDirty keeps its pending-change state.
		/// </summary>
		public BaseGUIDModel(BaseGUIDModel oldModel)
		{
			Id = oldModel.Id;
			IsDirty = oldModel.IsDirty;
		}

		[PrimaryKey]
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="GalroVex.Models.Old.BaseGUIDModel"/> is dirty.
		/// </summary>
		/// <value><c>true</c> if is dirty; otherwise, <c>false</c>.</value>
		public bool IsDirty { get; set; }
    }

    /// <summary>
    /// Base for records keyed by a nullable integer.
    /// </summary>
    public class BaseIdModel
    {
        public BaseIdModel()
        {
        }

        [PrimaryKey]
        public int? Id { get; set; }
    }
}
