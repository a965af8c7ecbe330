/*
 * Filter value kinds start at 1, so the default value 0 matches none.
 */
namespace Privivia.Services.Interfaces.Paging
{
    public enum FilterParamType
    {
        String = 1,
        Bool = 2,
        Int = 3,
        Guid=4,
        DateTime=5
    }
}
