namespace Models.VM;

public class NotesEntityVM
{
}
