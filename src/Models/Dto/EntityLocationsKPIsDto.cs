/*
 * Location figures: the top location name and the totals of cities and states.
 */
namespace Models.Dto;

public class EntityLocationsKPIsDto
{
    public string? TopLocation { get; set; }
    public int TotalCities { get; set; }
    public int TotalStates { get; set; }
}
