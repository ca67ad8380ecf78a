/*
 * Converts view-layer tooltip data into the studio's own tooltip data type.
 */
using Studio.Presentation.Data;
using Studio.View.Data;

namespace Studio.Presentation.Services
{
	public interface ITooltipMappingService
	{
		StudioTooltipData MapTooltip(TooltipViewData viewData);
	}
}
