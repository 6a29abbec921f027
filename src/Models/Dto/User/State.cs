namespace Models.Dto.User;

/// <summary>A state of <c>wwwroot/us countries.json</c>, with its counties and their cities.</summary>
public class State
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public List<County>? Counties { get; set; }
}

public class County
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public List<City>? Cities { get; set; }
}

public class City
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
