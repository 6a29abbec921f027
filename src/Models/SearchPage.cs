namespace Models;

public class SearchPage
{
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
}
