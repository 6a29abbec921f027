/*
 * Counts of entities by status: active, inactive and pending.
 */
namespace Models.Dto.User;

public class EntityKPIsDto
{
    public int ActiveCount { get; set; }
    public int InActiveCount { get; set; }
    public int PendingCount { get; set; }
}
