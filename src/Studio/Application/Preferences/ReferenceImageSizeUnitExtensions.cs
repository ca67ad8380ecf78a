/*
 * Maps each ReferenceImageSizeUnit to a short display label and to a scale factor. Any value
 * outside the five listed units throws ArgumentOutOfRangeException.
 */
using System;
using Studio.DataModel.Preferences.DataTypes;

namespace Studio.Application.Preferences
{
	public static class ReferenceImageSizeUnitExtensions
	{
		public static string UnitString(this ReferenceImageSizeUnit unit) => unit switch
		{
			ReferenceImageSizeUnit.Studs  => "Stud",
			ReferenceImageSizeUnit.Inches => "In",
			ReferenceImageSizeUnit.Mms    => "mm",
			ReferenceImageSizeUnit.Cms    => "cm",
			ReferenceImageSizeUnit.Ldus   => "LDU",
			_                             => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
		};

		/// <summary>
		/// The factors are ratios to Ldus, which is 1. Studs is 20, so 20 times Ldus, and Mms at
		/// 2.5 is one tenth of Cms at 25.
		/// </summary>
		public static float UnitMultiplier(this ReferenceImageSizeUnit unit) => unit switch
		{
			ReferenceImageSizeUnit.Studs  => 20f,
			ReferenceImageSizeUnit.Inches => 64f,
			ReferenceImageSizeUnit.Cms    => 25f,
			ReferenceImageSizeUnit.Mms    => 2.5f,
			ReferenceImageSizeUnit.Ldus   => 1,
			_                             => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
		};
	}
}
