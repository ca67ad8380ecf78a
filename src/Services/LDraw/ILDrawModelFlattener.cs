/*
 * Flattens a given LDrawModel and returns nothing.
 */
namespace Services.LDraw
{
    public interface ILDrawModelFlattener
    {
        void FlattenModel(LDrawModel model);
    }
}
