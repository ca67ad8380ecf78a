// Stand-in for Zenject (outside library), written from the program's calls: the life-cycle and factory interfaces.
namespace Zenject
{
    /// <summary>Called once by the context after all installers ran and the non-lazy bindings were built.</summary>
    public interface IInitializable
    {
        void Initialize();
    }

    /// <summary>Called every frame (Update) by the context's kernel.</summary>
    public interface ITickable
    {
        void Tick();
    }

    /// <summary>Called every frame (LateUpdate) by the context's kernel.</summary>
    public interface ILateTickable
    {
        void LateTick();
    }

    /// <summary>Called every physics step (FixedUpdate) by the context's kernel.</summary>
    public interface IFixedTickable
    {
        void FixedTick();
    }

    /// <summary>Called when the context is destroyed, after every IDisposable.</summary>
    public interface ILateDisposable
    {
        void LateDispose();
    }

    /// <summary>Checked when the bindings are validated (not during a normal run).</summary>
    public interface IValidatable
    {
        void Validate();
    }

    public interface IFactory
    {
    }

    public interface IFactory<out TValue> : IFactory
    {
        TValue Create();
    }

    public interface IFactory<in TParam1, out TValue> : IFactory
    {
        TValue Create(TParam1 param1);
    }

    public interface IFactory<in TParam1, in TParam2, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2);
    }

    public interface IFactory<in TParam1, in TParam2, in TParam3, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3);
    }

    public interface IFactory<in TParam1, in TParam2, in TParam3, in TParam4, out TValue> : IFactory
    {
        TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);
    }
}
