/// <summary>
/// Why a render failed; None when it did not (stored by name).
/// </summary>
public enum RenderErrorCode
{
    None,
    RendererNotFound,
    TargetDirNotExist,
    ColladaNotExist,
    ImageNotFound,
    RendererError,
}
