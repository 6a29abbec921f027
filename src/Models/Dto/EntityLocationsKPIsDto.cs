namespace Models.Dto;

public class EntityLocationsKPIsDto
{
}
