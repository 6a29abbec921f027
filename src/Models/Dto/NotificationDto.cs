/*
 * A notification message together with the time it was sent.
 */
namespace Models.Dto;

public class NotificationDto
{
    public long Id { get; set; }
    public string Message { get; set; }
    public DateTime TimeSent { get; set; }
}
