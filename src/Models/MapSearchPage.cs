/*
 * Extends SearchPage with map filters, the found markers and a separate map page size.
 */
using Models.Dto.User;

namespace Models;

public class MapSearchPage : SearchPage
{
    public string? Specilaties { get; set; }
    /// <summary>
    /// Each filter is nullable, so an unset filter can be told apart from 0.
    /// </summary>
    public double? FilterDistance { get; set; }
    public int? EntityType { get; set; }
    public int? CityId { get; set; }
    public int? StateId { get; set; }
    public int? CountyId { get; set; }
    public int? CategoryId { get; set; }
    public int[]? SpecialtyId { get; set; }
    public List<EntityMapDetails>? Mappers { get; set; }
    public int MapDisplayPerPage { get; set; }
}
