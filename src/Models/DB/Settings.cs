/*
 * Per-user settings row that stores the user's timezone as a string.
 */
namespace Models.DB;

public class Settings
{
    public int Id { get; set; }
    public string UserId { get; set; }
    public string Timezone { get; set; }
}
