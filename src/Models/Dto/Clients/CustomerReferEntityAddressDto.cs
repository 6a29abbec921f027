namespace Models.Dto.Clients;

/// <summary>An entity (or the provider itself) a customer is referred to, at one of its addresses.</summary>
public class CustomerReferEntityAddressDto
{
    public string Id { get; set; }
    public long? AddressId { get; set; }
    public int PathOrder { get; set; }
    public CustomerReferServiceProviderAddressDto[]? ServiceProviders { get; set; }
}
