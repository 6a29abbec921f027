/*
 * Groups one KPI object per dashboard section, and SPKPIsDto reuses EntityKPIsDto for service
 * providers.
 */
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Clients;
using Models.Dto.User;
using Models.VM;

namespace Models.Dto.Dashboard;

/// <summary>The KPIs a dashboard report is made of, one set per report type.</summary>
public class DashboardKPIsDto
{
    /// <summary>
    /// None of these is initialized, so a section not filled for a report stays null and readers
    /// must check it before use.
    /// </summary>
    public CustomerKPIsDto CustomerKPIsDto { get; set; }
    public ReferralInboundKPIsDto ReferralInboundKPIsDto { get; set; }
    public ReferralOutboundKPIsDto ReferralOutboundKPIsDto { get; set; }
    public CategoryKPIsDto CategoryKPIsDto { get; set; }
    public EntityLocationsKPIsDto EntityLocationsKPIsDto { get; set; }
    public EntityMapKPIsVM EntityMapKPIsVM { get; set; }
    public EntityKPIsDto EntityKPIsDto { get; set; }
    public EntityKPIsDto SPKPIsDto { get; set; }
}
