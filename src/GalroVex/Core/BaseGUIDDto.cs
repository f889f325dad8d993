/*
 * Base data object that carries a string Id, which any caller can set.
 */
namespace GalroVex.Core
{
    using AutoMapper;

    public class BaseGUIDDto
    {
        public BaseGUIDDto()
        {
        }

        public string Id
        {
            get;
            set;
        }
    }
}
