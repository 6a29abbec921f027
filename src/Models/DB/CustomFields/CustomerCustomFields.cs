/*
 * One customer's value for one custom field, stored as nullable text, with both links navigable.
 */
using Models.DB.Clients;

namespace Models.DB.CustomFields;

public class CustomerCustomFields
{
    public long Id { get; set; }
    public Guid ClientId { get; set; }
    public Customer? Client { get; set; }
    public long CustomFieldsId { get; set; }
    public CustomFields? CustomFields { get; set; }
    public string? Value { get; set; }
}
