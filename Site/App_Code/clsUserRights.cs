/// <summary>The rights a user group can have on a page.</summary>
public class clsUserRights
{
    public const int View = 1;
}
