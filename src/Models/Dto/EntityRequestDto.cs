/*
 * A request raised by a user entity, with a numeric type and status, an untyped payload, and
 * optional notes and rejection notes.
 */
using Data.Utility.EnumModels;
using Models.Dto.User;

namespace Models.Dto;

public class EntityRequestDto
{
    public long Id { get; set; }
    public long UserEntityId { get; set; }
    public UserEntityBasicDetails? UserEntity { get; set; }
    public int RequestType { get; set; }
    public int Status { get; set; }
    public EnumStatusModel? EnumStatusModel { get; set; }
    /// <summary>
    /// Obj is typed as object, so readers must know its runtime shape before they cast it.
    /// </summary>
    public object? Obj { get; set; }
    public NotesDto? Notes { get; set; }
    public NotesDto? RejectionNotes { get; set; }
    public DateTime Created_at { get; set; }
}
