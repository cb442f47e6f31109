/*
 * Declares an empty model class; CAdminUser.CompaniesList holds a list of it.
 */
namespace DorsaLix
{
    public class CMiniData
    {
    }
}
