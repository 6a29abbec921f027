namespace Models;

/// <summary>What a category list's search term is matched against (<see cref="SearchPage.FilterBy"/>).</summary>
public enum SearchFilter
{
    CategoryName = 1,
    SpecialityName = 2,
    ManagedBy = 3
}
