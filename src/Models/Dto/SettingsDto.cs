/*
 * Carries a timezone id as its only setting.
 */
namespace Models.Dto;

public class SettingsDto
{
    public string Timezone { get; set; }
}
