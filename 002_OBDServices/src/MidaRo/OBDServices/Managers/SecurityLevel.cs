/*
 * Two security levels, numbered from zero.
 */
namespace MidaRo.OBDServices.Managers
{
    public enum SecurityLevel
    {
        Level1 = 0,
        Level2 = 1
    }
}
