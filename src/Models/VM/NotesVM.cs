namespace Models.VM;

public class NotesVM
{
}
