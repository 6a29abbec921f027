namespace Models.Dto.CustomFields;

public class CustomFieldTableDisplayFieldsDto
{
}
