namespace Models.Dto.User;

public class EntityKPIsDto
{
}
