using System.Collections.Generic;

namespace InstructionMaker
{
    /// <summary>
    /// Undo action for moving parts into a step. It is built before the move and records where each
    /// part was and what the step held. When the step was inserted for this move (isNewStep), undo
    /// also removes the step and redo inserts it again at its index.
    /// </summary>
    public class UpdateStepInfoAction : UndoAction
    {
        private readonly LDrawStep _step;
        private readonly List<LDrawPart> _partList;
        private readonly List<LDrawStep> _oldParentSteps;
        private readonly List<LDrawPrimitive> _oldStepPrimitives;
        private readonly bool _isNewStep;
        private readonly int _stepIndex;

        public UpdateStepInfoAction(LDrawStep step, List<LDrawPart> partList, bool isNewStep = false)
        {
            _step = step;
            _partList = new List<LDrawPart>(partList);
            _isNewStep = isNewStep;
            _oldStepPrimitives = new List<LDrawPrimitive>(step.SubPrimitives);
            _oldParentSteps = new List<LDrawStep>(_partList.Count);
            foreach (var part in _partList)
            {
                _oldParentSteps.Add(part.ParentStep);
            }
            _stepIndex = step.ParentModel != null ? step.ParentModel.Steps.IndexOf(step) : -1;
        }

        public override void undo()
        {
            setEditingPart();

            var changedSteps = new HashSet<LDrawStep> { _step };
            _step.clearSubPrimitives();
            foreach (var primitive in _oldStepPrimitives)
            {
                _step.addSubPrimitive(primitive, false);
            }

            for (int i = 0; i < _partList.Count; i++)
            {
                var part = _partList[i];
                var oldStep = _oldParentSteps[i];
                if (oldStep == null || oldStep == _step)
                {
                    continue;
                }

                part.ParentStep?.removeSubPrimitive(part, false);
                oldStep.addSubPrimitive(part, false);
                changedSteps.Add(oldStep);
            }

            foreach (var step in changedSteps)
            {
                step.NotifyChangedSubPrimitive(null);
            }

            if (_isNewStep)
            {
                BelleMexWrapper.Instance.removeStep(_step, false);
            }
        }

        public override void redo()
        {
            setEditingPart();

            if (_isNewStep && _stepIndex >= 0)
            {
                BelleMexWrapper.Instance.insertStep(_stepIndex, _step, false);
            }

            BelleMexWrapper.Instance.updateStepInfo(_step, _partList, false);
        }
    }
}
