namespace Models.Dto;

public class CoverImagesWithType
{
}
