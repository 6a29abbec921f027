namespace Models.Dto;

public class OrganizationDto
{
}
