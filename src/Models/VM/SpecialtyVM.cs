/*
 * A specialty's int id and its optional name.
 */
namespace Models.VM;

public class SpecialtyVM
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
