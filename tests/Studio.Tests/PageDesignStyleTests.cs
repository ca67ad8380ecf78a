/*
 * Checks the length-unit conversions and name lookups of the page design styles: pixels come out
 * as whole numbers, an unknown unit string falls back to pixels, and a missing arrow style gets
 * the filled-triangle dropdown icon.
 */
using Ins_StyleHelper;
using UnityEngine;
using Xunit;

namespace Studio.Tests
{
    /// <summary>
    /// Unit conversions and names of the instruction page design styles.
    /// </summary>
    public class PageDesignStyleTests
    {
        [Fact]
        public void ConvertUnits_RoundsPixelsToWholeNumbersAndGoesThroughMillimeters()
        {
            // 10 mm is 28.35 px at 72 points per inch, rounded to 28.
            Assert.Equal(28f, LengthUnit.ConvertUnits(10f, LengthUnitT.Millimeters, LengthUnitT.Pixels));
            // One inch converts to 25.4 mm; the extra argument of 3 is passed to ConvertUnits, and
            // the comparison checks three decimal places.
            Assert.Equal(25.4f, LengthUnit.ConvertUnits(1f, LengthUnitT.Inches, LengthUnitT.Millimeters, 3), 3);
            // The Vector4 overload converts each component alike: 1, 2 and 0.5 inches become 72,
            // 144 and 36 pixels.
            var margins = LengthUnit.ConvertUnits(new Vector4(1f, 2f, 0.5f, 0f), LengthUnitT.Inches, LengthUnitT.Pixels);
            Assert.Equal(new Vector4(72f, 144f, 36f, 0f), margins);
        }

        [Fact]
        public void LengthType_FallsBackToPixelsForAnUnknownUnit()
        {
            Assert.Equal(LengthUnitT.Millimeters, LengthUnit.GetLengthType(LengthUnit.GetUnitString(LengthUnitT.Millimeters)));
            Assert.Equal(LengthUnitT.Pixels, LengthUnit.GetLengthType("cm"));
        }

        [Fact]
        public void ArrowStyleIcon_NoArrowFallsBackToTheFilledTriangle()
        {
            Assert.Equal("arrow-head-circle-empty-dropdown", ArrowStyle.GetArrowStyleDropdownIconName(ArrowStyleT.CircleEmpty));
            Assert.Equal("arrow-head-triangle-filled-dropdown", ArrowStyle.GetArrowStyleDropdownIconName(ArrowStyleT.None));
        }
    }
}
