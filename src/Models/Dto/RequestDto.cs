namespace Models.Dto;

public class RequestDto
{
}
