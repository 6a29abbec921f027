/*
 * Map KPIs: active entities and providers, and how many states, cities and counties.
 */
namespace Models.VM;

public class EntityMapKPIsVM
{
    public int ActiveEntities { get; set; }
    public int ActiveProviders { get; set; }
    public int TotalStates { get; set; }
    public int TotalCities { get; set; }
    public int TotalCounties { get; set; }
}
