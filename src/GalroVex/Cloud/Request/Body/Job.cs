namespace GalroVex.Cloud.Request.Body
{
    using GalroVex.Cloud.DTO;

    public static class Job
    {
        /// <summary>
        /// One line of address, as Location.Full writes it: "12 Main St  Austin, TX 78701".
        /// </summary>
        public static string CollateAddress(LocationDTO location)
        {
            if (location == null)
                return string.Empty;
            return string.Format("{0} {1} {2}, {3} {4}", location.Street1, location.Street2, location.City, location.State, location.Zip);
        }
    }
}
