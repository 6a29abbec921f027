/*
 * Holds the Entity role's name as a single constant string.
 */
namespace Data.Utility.Constants;

public static class RolesConstant
{
    public const string EntityRole = "Entity";
}
