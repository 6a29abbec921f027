namespace Models.Dto.CustomFields;

public class CustomFieldsDto
{
}
