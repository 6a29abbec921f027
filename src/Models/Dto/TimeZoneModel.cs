/*
 * A timezone entry with its name and language.
 */
namespace Models.Dto;

public class TimeZoneModel
{
    public string Name { get; set; }
    public string Language { get; set; }
}
