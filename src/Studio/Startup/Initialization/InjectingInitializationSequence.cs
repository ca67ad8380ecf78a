/*
 * Builds the ordered list of initialization steps from a list of types. Each type is bound as a
 * singleton in a child DI container and then resolved. The steps are created on the first GetSteps
 * call, and the same list is returned after that.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Studio.Startup.Initialization
{
    public class InjectingInitializationSequence : IInitializationSequence, IDisposable
    {
        private readonly IReadOnlyList<Type> _stepOrder;
        private readonly DiContainer _container;

        private List<IInitializationStep> _steps;

        public InjectingInitializationSequence(IReadOnlyList<Type> stepOrder, DiContainer container)
        {
            _stepOrder = stepOrder;
            // A sub-container keeps the step bindings out of the parent container.
            _container = container.CreateSubContainer();
        }

        public List<IInitializationStep> GetSteps()
        {
            if (_steps == null)
                CreateSteps();
            
            return _steps;
        }

        private void CreateSteps()
        {
            _steps = new List<IInitializationStep>(_stepOrder.Count);
            
            foreach (var step in _stepOrder)
                _container.BindInterfacesAndSelfTo(step).AsSingle();

            // Every step is bound and flushed before any is resolved. A step can then inject any
            // other listed step or its interfaces, whatever their order in the list.
            _container.FlushBindings();
            
            foreach (var step in _stepOrder)
                _steps.Add((IInitializationStep) _container.Resolve(step));
        }

        public void Dispose()
        {
        }
    }
}
