// Stand-in for SciChart: the string IsNullOrEmpty extension the reports call.
namespace SciChart.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
