namespace Data.Utility.EnumModels;

/// <summary>A status value with its name, for lists.</summary>
public class EnumStatusModel
{
    public EnumStatusModel(Enum status)
    {
        Id = Convert.ToInt32(status);
        Name = status.ToString();
    }

    public int Id { get; set; }
    public string Name { get; set; }
}
