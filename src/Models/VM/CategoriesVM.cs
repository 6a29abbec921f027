namespace Models.VM;

public class CategoriesVM
{
}
