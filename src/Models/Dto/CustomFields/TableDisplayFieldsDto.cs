namespace Models.Dto.CustomFields;

/// <summary>A table's columns (static and custom fields) and its rows.</summary>
public class TableDisplayFieldsDto
{
    public List<TableDisplayFieldsColumnDto> Columns { get; set; } = [];
    public object? Data { get; set; }
}

public class TableDisplayFieldsColumnDto
{
    public long Id { get; set; }
    public string Label { get; set; }
    public string Key { get; set; }
    public bool FilterBy { get; set; }
    public bool Sortable { get; set; } = true;
    public bool IsDefault { get; set; }
}
