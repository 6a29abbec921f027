/*
 * Paging and search state shared by list requests and their results. Request fields such as page,
 * size, term, filter and coordinates sit beside result fields such as totals, flags and data.
 */
namespace Models;

public class SearchPage
{
    /// <summary>
    /// CurrentPage and Page default to 1 and PageSize to 10, so a request that sets none of them
    /// starts at page 1 with 10 rows per page.
    /// </summary>
    public int CurrentPage { get; set; } = 1;
    public int PageSize { get; set; } = 10;
    public int TotalCount { get; set; }
    public int TotalPages { get; set; }
    public bool HasNext { get; set; }
    public bool HasPrevious { get; set; }
    public string? SearchTerm { get; set; }
    public int FilterBy { get; set; }
    public object? Data { get; set; }
    public int Status { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public string? SearchText { get; set; }
    public int Page { get; set; } = 1;
    public List<object>? Results { get; set; }
    public int Total { get; set; }
    public string? SurveyLink { get; set; }
}
