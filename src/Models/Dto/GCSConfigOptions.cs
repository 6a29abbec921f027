namespace Models.Dto;

public class GCSConfigOptions
{
}
