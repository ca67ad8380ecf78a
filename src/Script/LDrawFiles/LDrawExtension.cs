/*
 * Extension methods that read, try to read and store an Ins_InsData object on an LDrawFile, always
 * under the same additional-data key "InstructionData", so every caller shares one slot.
 * GetInsData is marked MaybeNull, so callers must handle a null result when nothing is stored.
 */
using System.Diagnostics.CodeAnalysis;
using Studio.Application.Exceptions;
using Studio.DataModel.Utility;

namespace Script.LDrawFiles
{
    public static class LDrawExtension
    {
        [return: MaybeNull]
        public static Ins_InsData GetInsData(this LDrawFile file)
        {
            return file.GetAdditionalDataOrDefault<Ins_InsData>("InstructionData");
        }

        public static bool TryGetInsData(this LDrawFile file, [MaybeNullWhen(false)] out Ins_InsData insData)
        {
            return file.TryGetAdditionalData<Ins_InsData>("InstructionData", out insData);
        }

        public static void SetInsData(this LDrawFile file, Ins_InsData insData)
        {
            file.SetAdditionalData("InstructionData", insData);
        }
    }
}
