/*
 * Records reversible actions as pairs of do and undo delegates on two stacks. Execute runs an
 * action and pushes it onto the undo stack. Undo and Redo move the top command between the stacks,
 * running its undo or its action. After each change, two BehaviorSubjects publish whether each
 * stack is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;



namespace AnimateItMobile.Core.ViewModel {
    public class UndoRedoBuffer {
        private readonly Stack<Command> _undoBuffer = new Stack<Command>();
        private readonly Stack<Command> _redoBuffer = new Stack<Command>();

        private readonly BehaviorSubject<bool> _canUndo = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> _canRedo = new BehaviorSubject<bool>(false);

        public bool CanUndo {
            get { return this._undoBuffer.Any(); }
        }

        public bool CanRedo {
            get { return this._redoBuffer.Any(); }
        }

        public IObservable<bool> CanUndoObservable
        {
            // The BehaviorSubject replays its latest value to new subscribers, starting with
            // false, and DistinctUntilChanged drops repeated values.
            get { return this._canUndo.DistinctUntilChanged(); }
        }

        public IObservable<bool> CanRedoObservable
        {
            get { return this._canRedo.DistinctUntilChanged(); }
        }

        public void Execute(Action action, Action undo) {
            var command = new Command(action, undo);
            // The action runs before anything is recorded, so if it throws, nothing is pushed and
            // the redo stack stays intact.
            action.Invoke();
            _undoBuffer.Push(command);
            // A new action invalidates the redo history.
            _redoBuffer.Clear();
            UpdateObservables();
        }

        /// <summary>
        /// Does nothing when the undo stack is empty; Redo behaves the same way with its own stack.
        /// </summary>
        public void Undo() {
            if (_undoBuffer.Any()) {
                var command = _undoBuffer.Pop();
                command.Undo.Invoke();
                _redoBuffer.Push(command);
                UpdateObservables();
            }
        }

        public void Redo() {
            if (_redoBuffer.Any()) {
                var command = _redoBuffer.Pop();
                command.Action.Invoke();
                _undoBuffer.Push(command);
                UpdateObservables();
            }
        }

        private void UpdateObservables() {
            _canUndo.OnNext(CanUndo);
            _canRedo.OnNext(CanRedo);
        }

        private class Command {
            public Action Action;
            public Action Undo;

            public Command(Action action, Action undo) {
                Action = action;
                Undo = undo;
            }
        }
    }
}
