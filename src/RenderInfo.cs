/*
 * Holds the settings and outcome of one image render and converts them to and from JSON. The
 * string constructor reads a JSON object with the keys config, cameraInfo, shouldTurnOffGround,
 * daeFile, targetFile, numParts, status and errorCode, then builds two summary objects from the
 * config. ToJsonData writes those same keys back. GetInfoStr combines status, timing and the
 * summaries into display strings. The timing, thread and process fields are runtime-only and are
 * not written to JSON.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PriviNex.Studio.Common.Runtime;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// TELBEVEXRenderer 에서 이미지 렌더한 결과 정보를 저장하는 클래스
/// </summary>
public class RenderInfo
{
    public RenderInfo() { }

    public RenderInfo(string contents)
    {
        // JToken.Parse throws on malformed text. A missing key makes the indexer return null, so
        // the ToString call on that key throws NullReferenceException.
        var json = JToken.Parse(contents);

        config = new TELBEVEXRendererConfig(json["config"].ToString());
        this.CameraInformation = new CameraInformation(json["cameraInfo"].ToString());

        // A JSON boolean prints as "True" or "False", and bool.Parse accepts either, ignoring
        // case.
        this.shouldTurnOffGround = bool.Parse(json["shouldTurnOffGround"].ToString());
        this.daeFile = (json["daeFile"]).ToString();
        this.targetFile = json["targetFile"].ToString();
        this.numParts = int.Parse(json["numParts"].ToString());

        // Enum.Parse matches the member name that ToJsonData writes with status.ToString(); an
        // unknown name throws ArgumentException.
        status = (RenderStatus)Enum.Parse(typeof(RenderStatus), json["status"].ToString());
        errorCode = (RenderErrorCode)Enum.Parse(typeof(RenderErrorCode), json["errorCode"].ToString());

        // Rebuilds the summaries so GetInfoStr works on a loaded instance; the parameterless
        // constructor leaves them null.
        SetTelbevexRenderInfo(this.config);
    }

    public TELBEVEXRendererConfig config;
    public RenderStatus status; // 성공여부 추상적 표현
    public RenderErrorCode errorCode; // 실패 원인
    public string daeFile;
    public string targetFile;
    public int numParts;
    public CameraInformation CameraInformation;
    public bool shouldTurnOffGround;

    /// <summary>
    /// These runtime fields are not part of ToJsonData, so they are lost on a save and load round
    /// trip.
    /// </summary>
    public DateTime startedAt;
    public DateTime finishedAt;
    public Thread thread;
    public bool isThreadAbortedByUser;
    public Process rendererProcess;
    /// <summary>
    /// Display summaries filled by SetTelbevexRenderInfo; they are derived from config and never
    /// serialized.
    /// </summary>
    JToken jDataTelbevexRenderInfo;
    JToken jDataTelbevexRenderAnimInfo;

    public JToken ToJsonData()
    {
        // config is stored as its string form, while cameraInfo is stored as the token from its
        // own ToJsonData.
        return new JObject
        {
            { "config", config.ToString() },
            { "cameraInfo", CameraInformation.ToJsonData() },
            { "shouldTurnOffGround", shouldTurnOffGround },
            { "daeFile", daeFile },
            { "targetFile", targetFile },
            { "numParts", numParts },
            { "status", status.ToString() },
            { "errorCode", errorCode.ToString() },
        };
    }

    public override string ToString()
    {
        return ToJsonData().ToString();
    }
    public string[] GetInfoStr()
    {
        var objInfo = new JObject();
        objInfo["Activity"] = "render image";
        objInfo["Renderer"] = "Eyesight";
        objInfo["Status"] = status.ToString();
        if (errorCode != RenderErrorCode.None)
        {
            objInfo["ErrorCode"] = errorCode.ToString();
        }
        // The elapsed time is the difference of the two timestamps, e.g. a start at 10:00:00 and a
        // finish at 10:01:30 give "00:01:30".
        objInfo["Elapsed time"] = finishedAt.Subtract(startedAt).ToString();
        objInfo["NumParts"] = numParts;

        // SetTelbevexRenderInfo must have run before this call. The third element is null when the
        // config has no animation.
        return new string[] {
            objInfo.ToString(),
            jDataTelbevexRenderInfo.ToString(),
            jDataTelbevexRenderAnimInfo?.ToString()
        };
    }
    public void SetTelbevexRenderInfo(TELBEVEXRendererConfig conf)
    {
        jDataTelbevexRenderInfo = new JObject();
        jDataTelbevexRenderInfo["Format"] = conf.ImageFormat.ToString();
        // For example, a width of 1920 and a height of 1080 give "1920x1080".
        jDataTelbevexRenderInfo["Size"] = conf.ImageWidth.ToString() + "x" + conf.ImageHeight.ToString();
        jDataTelbevexRenderInfo["Samples"] = conf.Samples.ToString();
        jDataTelbevexRenderInfo["Ground"] = conf.IsShowGround.ToString();
        jDataTelbevexRenderInfo["IsTrans"] = conf.IsTransBg.ToString();
        jDataTelbevexRenderInfo["Light"] = conf.LightType.ToString();
        jDataTelbevexRenderInfo["GPU"] = conf.IsUsingGPU.ToString();
        jDataTelbevexRenderInfo["StudLogo"] = conf.IsUsingLegoLogoOnStud.ToString();
        // These two keys appear only when the feature is enabled, and they are stored as JSON
        // booleans rather than strings.
        if (conf.IsEnableUVDegradation) jDataTelbevexRenderInfo["UVDegradation"] = conf.IsEnableUVDegradation;
        if (conf.IsEnableScratch) jDataTelbevexRenderInfo["Scratches"] = conf.IsEnableScratch;

        // Cleared first so that a non-animated config drops anim info left over from an earlier
        // call.
        jDataTelbevexRenderAnimInfo = null;
        if (conf.IsAnim)
        {
            jDataTelbevexRenderAnimInfo = new JObject();
            var jAnim = new JObject();

            jAnim["FPS"] = conf.Anim_FPS;
            jAnim["Dur"] = conf.Anim_Duration;
            if (conf.Anim_IsShowBuildingSeq)
            {
                var jBuildingSeq = new JObject();
                jBuildingSeq["Type"] = conf.Anim_BuildingSeqType.ToString();
                jBuildingSeq["DurRatio"] = conf.Anim_BuildingSeqRatio.ToString();
                if (conf.Anim_BuildingSeqBrickFalling)
                {
                    jBuildingSeq["Falling"] = true.ToString();
                }
                jAnim["BuildingSeq"] = jBuildingSeq;
            }
            if (conf.Anim_IsShowRotation)
            {
                var jRotation = new JObject();
                jRotation["Speed"] = conf.Anim_RotationSpeed;
                // The rotation direction is written as "CW" when IsRotateCW is true and "CCW"
                // otherwise.
                jRotation["Dir"] = conf.Anim_IsRotateCW ? "CW" : "CCW";
                jAnim["Rotation"] = jRotation;
            }
            jDataTelbevexRenderAnimInfo["Anim"] = jAnim;
        }
    }
}
