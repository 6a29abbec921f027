namespace Models.Dto.Clients;

/// <summary>A service provider of an entity a customer is referred to, at one of its addresses.</summary>
public class CustomerReferServiceProviderAddressDto
{
    public string Id { get; set; }
    public long? AddressId { get; set; }
    public int PathOrder { get; set; }
}
