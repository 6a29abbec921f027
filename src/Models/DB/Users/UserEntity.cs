/*
 * Pairs a User with an Entity user under one category and holds that pairing's addresses,
 * specialties, provider-address links, surveys and materials. Each related user is referenced by a
 * nullable string id next to a navigation property.
 */
using Models.DB.CategoriesSpecialty;
using Models.DB.Surveys;

namespace Models.DB.Users;

public class UserEntity
{
    public long Id { get; set; }
    /// <summary>
    /// UserId, EntityId, CreatedById and EntityLinkId each hold a User's string id and pair with
    /// the navigation that shares their stem.
    /// </summary>
    public string? UserId { get; set; }
    public string? EntityId { get; set; }
    public User? User { get; set; }
    public User? Entity { get; set; }
    public int CategoryId { get; set; }
    public Category? Category { get; set; }
    public DateTime Created_at { get; set; } = DateTime.UtcNow;
    public int EntityType { get; set; }
    public string? Phone { get; set; }
    public string? CountryCode { get; set; }
    public string? CreatedById { get; set; }
    public User? CreatedBy { get; set; }
    public string? EntityLinkId { get; set; }
    public User? EntityLink { get; set; }
    /// <summary>The row count the distance queries return beside each page row (always 0 in the table).</summary>
    public int Total { get; set; }
    /// <summary>
    /// At most one location per pairing; the collections below default to empty, so they are never
    /// null on a new object.
    /// </summary>
    public EntityLocation? EntityLocations { get; set; }
    public List<EntityAddress> EntityAddresses { get; set; } = [];
    public List<EntitySpecialty> EntitySpecialties { get; set; } = [];
    public List<SPLinkedEntityAddress> SPLinkedEntityAddresses { get; set; } = [];
    public List<CustomerSurvey> CustomerSurvey { get; set; } = [];
    public ICollection<Materials> Materials { get; set; } = [];
}
