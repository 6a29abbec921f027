namespace Models.Dto;

public class EmailTemplateData
{
}
