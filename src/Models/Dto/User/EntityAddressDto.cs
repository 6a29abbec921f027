namespace Models.Dto.User;

public class EntityAddressDto
{
    public int Index { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
}
