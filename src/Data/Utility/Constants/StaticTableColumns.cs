/*
 * Defines the fixed columns of the customer and network tables as negative-id enums and builds
 * descriptors for them. Each list property creates a new list on every read, so a caller may sort
 * or change it without affecting later reads. Column converts the enum value to a long with
 * Convert.ToInt64; for example, CustomerStaticTableColumns.Phone becomes -3, which keeps it apart
 * from the custom field ids stored in the same ColumnId.
 */
using Models.Dto.CustomFields;

namespace Data.Utility.Constants;

/// <summary>
/// The fixed columns of the customer table. Their ids share <c>CustomFieldTableDisplayFields.ColumnId</c> with the
/// custom fields' ids, so they are negative; the full name is the column -1 that every customer table starts with.
/// </summary>
public enum CustomerStaticTableColumns
{
    /// <summary>
    /// Name gets no descriptor in CustomerTableStaticColumns; the list starts at Email.
    /// </summary>
    Name = -1,
    Email = -2,
    Phone = -3,
    Address = -4,
    CreatedBy = -5,
    CreatedAt = -6,
    Gender = -7,
    InquiryDate = -8,
    InquiryDetails = -9,
    ServiceIndustry = -10,
    ServiceSpecialties = -11,
    PreferredContact = -12,
    PreferredLanguage = -13,
    ReferralSource = -14
}

/// <summary>The fixed columns of the network (entity) table.</summary>
public enum NetworkStaticTableColumns
{
    /// <summary>
    /// As with customers, Name has no descriptor in NetworkTableStaticColumns.
    /// </summary>
    Name = -1,
    Email = -2,
    Phone = -3,
    Address = -4,
    Category = -5,
    Location = -6,
    Specialty = -7,
    Rating = -8
}

/// <summary>The fixed columns a table can show beside its custom fields (a new list on each read).</summary>
public static class StaticTableColumns
{
    /// <summary>
    /// Only Email through Created By are defaults, and only Email through Created By (excluding
    /// Created At) are filterable. Inquiry Details and Service Specialties cannot be sorted. The
    /// third argument becomes each column's Key.
    /// </summary>
    public static List<TableDisplayFieldsColumnDto> CustomerTableStaticColumns =>
    [
        Column(CustomerStaticTableColumns.Email, "Email", "email", filterBy: true, isDefault: true),
        Column(CustomerStaticTableColumns.Phone, "Phone", "phone", filterBy: true, isDefault: true),
        Column(CustomerStaticTableColumns.Address, "Address", "address", filterBy: true, isDefault: true),
        Column(CustomerStaticTableColumns.CreatedBy, "Created By", "created_by", filterBy: true, isDefault: true),
        Column(CustomerStaticTableColumns.CreatedAt, "Created At", "created_at", isDefault: true),
        Column(CustomerStaticTableColumns.Gender, "Gender", "gender"),
        Column(CustomerStaticTableColumns.InquiryDate, "Inquiry Date", "inquiryDate"),
        Column(CustomerStaticTableColumns.InquiryDetails, "Inquiry Details", "inquiryDetails", sortable: false),
        Column(CustomerStaticTableColumns.ServiceIndustry, "Service Industry", "serviceIndustryName"),
        Column(CustomerStaticTableColumns.ServiceSpecialties, "Service Specialties", "serviceSpecialtiesName", sortable: false),
        Column(CustomerStaticTableColumns.PreferredContact, "Preferred Contact", "preferredContact"),
        Column(CustomerStaticTableColumns.PreferredLanguage, "Preferred Language", "preferredLanguage"),
        Column(CustomerStaticTableColumns.ReferralSource, "Referral Source", "referralSource")
    ];

    /// <summary>
    /// Email through Location are filterable defaults. Specialty cannot be sorted, and Rating is
    /// neither filterable nor a default.
    /// </summary>
    public static List<TableDisplayFieldsColumnDto> NetworkTableStaticColumns =>
    [
        Column(NetworkStaticTableColumns.Email, "Email", "email", filterBy: true, isDefault: true),
        Column(NetworkStaticTableColumns.Phone, "Phone", "phone", filterBy: true, isDefault: true),
        Column(NetworkStaticTableColumns.Address, "Address", "address", filterBy: true, isDefault: true),
        Column(NetworkStaticTableColumns.Category, "Category", "category", filterBy: true, isDefault: true),
        Column(NetworkStaticTableColumns.Location, "Location", "location", filterBy: true, isDefault: true),
        Column(NetworkStaticTableColumns.Specialty, "Specialty", "specialty", sortable: false),
        Column(NetworkStaticTableColumns.Rating, "Rating", "rating")
    ];

    /// <summary>
    /// Unless overridden, a column is sortable, not filterable and not a default. Its Id is the
    /// enum's numeric value; for example, NetworkStaticTableColumns.Rating gives -8.
    /// </summary>
    private static TableDisplayFieldsColumnDto Column(Enum id, string label, string key, bool filterBy = false, bool sortable = true, bool isDefault = false)
        => new() { Id = Convert.ToInt64(id), Label = label, Key = key, FilterBy = filterBy, Sortable = sortable, IsDefault = isDefault };
}
