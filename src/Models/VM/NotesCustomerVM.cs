namespace Models.VM;

public class NotesCustomerVM
{
}
