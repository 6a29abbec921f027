namespace Models;

public class MapSearchPage
{
}
