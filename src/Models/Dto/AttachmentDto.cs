namespace Models.Dto;

public class AttachmentDto
{
}
