/*
 * Carries one uploaded file along with an optional text description.
 */
using Microsoft.AspNetCore.Http;

namespace Models.VM;

public class MaterialVM
{
    public IFormFile Material { get; set; }
    public string? Description { get; set; }
}
