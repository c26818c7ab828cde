/*
 * Build kinds; PROD is an alias sharing Production's value of zero.
 */
namespace NorveNex.Models
{
    public enum BuildType
    {
        Production = 0,
        Beta = 1,
        Dev = 2,
        PROD = Production,
    }
}
