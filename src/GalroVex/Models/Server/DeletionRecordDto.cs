/*
 * Carries two optional identifiers, a long Id and an int LocalId, with no behavior.
 */
using AutoMapper;
using Newtonsoft.Json;
using System.Linq.Expressions;

namespace GalroVex.Models.Server
{
    using Database;
    using Old;

    public class DeletionRecordDto
    {
        public long? Id { get; set; }
        public int? LocalId { get; set; }
    }
}
