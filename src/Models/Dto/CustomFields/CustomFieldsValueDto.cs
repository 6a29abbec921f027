namespace Models.Dto.CustomFields;

public class CustomFieldsValueDto
{
}
