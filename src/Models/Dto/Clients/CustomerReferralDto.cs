/*
 * A customer with the user entities they are referred to and optional notes; the list starts
 * empty.
 */
using Models.Dto.User;

namespace Models.Dto.Clients;

public class CustomerReferralDto
{
    public CustomerDto? Customer { get; set; }
    public List<UserEntityBasicDetails> ReferralUsers { get; set; } = [];
    public string? CustomerNotes { get; set; }
}
