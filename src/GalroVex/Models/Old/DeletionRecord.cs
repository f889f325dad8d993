/*
 * A GUID-keyed row that records a deletion as a model type string and the deleted entity's key.
 */
using System;

namespace GalroVex.Models.Old
{
    public class DeletionRecord : BaseGUIDModel
    {
        public DeletionRecord()
        {
        }

        public String ModelType { get; set; }

        public String EntityId { get; set; }
    }
}
