/// <summary>The rights a user group can have on a page.</summary>
public class clsUserRights
{
    public const int View = 1;
    public const int Add = 2;
    public const int Modify = 3;
    public const int Delete = 4;
}
