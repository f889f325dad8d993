namespace GalroVex.Cloud
{
    /// <summary>
    /// An employer's company as it is saved into the local Company table.
    /// </summary>
    public class CompanyDTO
    {
        public DTO.CompanyDTO Company { get; set; }
    }
}
