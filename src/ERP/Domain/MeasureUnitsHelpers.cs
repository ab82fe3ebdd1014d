namespace ERP.Domain.Helpers
{
    public static class MeasureUnitsHelpers
    {
        /// <summary>
        /// Converts a quantity of the product from one measure unit to another. The unit factors of
        /// the ERP are not part of this build, so only a quantity already in the target unit
        /// converts; any other pair gives false and a converted value of 0.
        /// </summary>
        public static bool TryConvert(int productId, int fromMeasureUnitId, int toMeasureUnitId, decimal dimension1, decimal dimension2, decimal grammage, decimal quantity, out decimal converted)
        {
            converted = fromMeasureUnitId == toMeasureUnitId ? quantity : decimal.Zero;
            return fromMeasureUnitId == toMeasureUnitId;
        }
    }
}
