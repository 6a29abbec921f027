/*
 * Numbers the dashboard report kinds from 1 to 8.
 */
namespace Models.Dto.Dashboard;

public enum ReportTypes
{
    Customer = 1,
    InboundReferral = 2,
    OutboundReferral = 3,
    ServiceCategory = 4,
    ServiceLocation = 5,
    Network = 6,
    Entity = 7,
    ServiceProvider = 8,
    /// <summary>
    /// These names alias earlier values; for example, Enum.Parse of "Locations" yields 5, the same
    /// as ServiceLocation.
    /// </summary>
    CustomerProfile = Customer,
    MyNetworkServiceCategory = ServiceCategory,
    Locations = ServiceLocation,
    Entities = Entity
}
