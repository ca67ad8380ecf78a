/*
 * Declares the polling flatten requests: by file name for both LOD levels, by file name for one
 * LOD level, or by model. It also declares a static instance, which implementations set.
 */
namespace Services.LDraw
{
    public interface IAsyncLDrawModelFlatteningService
    {
        /// <summary>
        /// LDrawにおけるpartの平坦化ができているかのチェックと平坦化リクエスト
        /// </summary>
        /// <param name="modelFileName">part番号</param>
        /// <returns>falseなら未完了</returns>
        bool RequestAndCheckModelFlattening(string modelFileName);

        bool RequestAndCheckModelFlattening(string modelFileName, bool useLod1);
        bool RequestAndCheckModelFlattening(LDrawModel model, bool useLod1 = false);

        public static IAsyncLDrawModelFlatteningService Instance { get; protected set; }
    }
}
