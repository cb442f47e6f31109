/*
 * Declares CDialingPlanRule, an empty model class in the DorsaLix namespace.
 */
namespace DorsaLix
{
    public class CDialingPlanRule
    {
    }
}
