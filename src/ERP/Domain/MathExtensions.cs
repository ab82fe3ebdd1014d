/*
 * Zero tests for ints; a null int? counts as zero, because GetValueOrDefault gives 0.
 */
namespace ERP.Domain.Utilities.MathExtensions
{
    public static class MathExtensions
    {
        public static bool IsNullOrZero(this int value)
        {
            return value == 0;
        }

        public static bool IsNullOrZero(this int? value)
        {
            return value.GetValueOrDefault() == 0;
        }
    }
}
