/*
 * Store of image bytes keyed by string id. AddImageData returns the id it assigns, while
 * AddImageDataWithId takes the id from the caller.
 */
using System.Collections.Generic;

namespace Script.InstructionMaker
{
    public interface IInstructionImageResourceCollection
    {
        Dictionary<string, byte[]> ImageIdToDataDic { get; }

        void Clear();
        
        void AddImageDataWithId(string imageId, byte[] imageData);
        
        string AddImageData(byte[] imageData);

        bool TryGetImageData(string imageId, out byte[] imageData);

        void ReBuildDic(Ins_InsData ins_data);
    }
}
