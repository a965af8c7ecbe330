/*
 * Stakeholder for property options: none, the test view or settings.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum PropertiesOptStakeholder
    {
        None,
        TestView,
        Settings
    }
}
