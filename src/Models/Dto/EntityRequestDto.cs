namespace Models.Dto;

public class EntityRequestDto
{
}
