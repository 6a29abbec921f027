/*
 * A message from one user to another with a seen flag; TimeSent defaults to the UTC time of
 * construction.
 */
using Models.DB.Users;

namespace Models.DB;

public class Notification
{
    public long Id { get; set; }
    public string? NotifyById { get; set; }
    public User? NotifyBy { get; set; }
    public string? NotifyToId { get; set; }
    public User? NotifyTo { get; set; }
    public string Message { get; set; }
    public bool IsSeen { get; set; }
    public DateTime TimeSent { get; set; } = DateTime.UtcNow;
}
