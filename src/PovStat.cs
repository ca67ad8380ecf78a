/*
 * Records one export or render run and builds two JSON summaries from it. The first covers the
 * activity, status, elapsed time and part count; the second covers the image settings of the
 * shared PovConfig. The caller fills in the public fields. GetInfoStr reads the config when it is
 * called, so later config changes show up in the result.
 */
using System;
using Newtonsoft.Json.Linq;

public class PovStat
{
	private readonly PovConfig conf;

	public DateTime finishedAt;

	public bool isPov;

	public int numParts;

	public DateTime startedAt;

	public PovExporter.PovStatus status;

	public PovStat(PovConfig conf)
	{
		this.conf = conf;
	}

	public string[] GetInfoStr()
	{
		JObject jObject = new JObject();
		jObject["Activity"] = (isPov ? "pov export" : "render image");
		jObject["Renderer"] = "POV-Ray";
		jObject["Status"] = status.ToString();
		// Both times must be set, because an unset finishedAt produces a negative span.
		jObject["Elapsed time"] = (finishedAt - startedAt).ToString();
		jObject["NumParts"] = numParts;
		JObject jObject2 = new JObject();
		jObject2["Format"] = conf.ImageFormat;
		// Uses the ImageHeight getter, so a preset ratio shows its derived height.
		jObject2["Size"] = conf.ImageWidth.ToString() + "x" + conf.ImageHeight.ToString();
		jObject2["Quality"] = conf.RenderQuality.ToString();
		// The detail block is added only for Custom quality; preset qualities report just their
		// name.
		if (conf.RenderQuality == PovrayPref.RenderQualityT.Custom)
		{
			JObject jObject3 = new JObject();
			jObject3["UseLgeo"] = conf.m_useLgeo.ToString();
			jObject3["StudLogo"] = conf.m_quality.ToString();
			jObject3["ShadowSoftness"] = conf.m_shadowSoftness.ToString();
			jObject3["MaxTraceLv"] = conf.m_maxTraceLevel.ToString();
			jObject2["QualityDetail"] = jObject3;
		}
		jObject2["Ground"] = conf.m_floor.ToString();
		jObject2["Light"] = conf.LightPositionType.ToString();
		return new string[2]
		{
			jObject.ToString(),
			jObject2.ToString()
		};
	}
}
