namespace DrameNex.Models.DTOs
{
    /// <summary>
    /// A company that runs selective collection, with its city's coordinates.
    /// </summary>
    public class CompanyDTO
    {
        public string CompanyName { get; set; }
        public decimal? CityLatitude { get; set; }
        public decimal? CityLongitude { get; set; }
        public decimal TotalDistance { get; set; }
        public string CompanySelectiveCollectionInfo { get; set; }
        public string CompanySelectiveCollectionLink { get; set; }
        public int? FileId { get; set; }
    }
}
