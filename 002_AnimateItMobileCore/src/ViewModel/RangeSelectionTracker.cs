/*
 * Keeps one contiguous, inclusive range of selected indices, with -1 at both ends meaning nothing
 * is selected. Every change goes through SetNewRange, which fires SelectionChanged only when the
 * bounds actually change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace AnimateItMobile.Core.ViewModel
{
    public class RangeSelectionTracker
    {
        private readonly Subject<System.Reactive.Unit> _selectionChanged = new Subject<System.Reactive.Unit>();
        public IObservable<System.Reactive.Unit> SelectionChanged { get { return _selectionChanged; } }

        private int _start = -1;
        private int _end = -1;

        public RangeSelectionTracker() { }

        public void Clear()
        {
            this.SetNewRange(-1, -1);
        }

        public IEnumerable<int> GetSelectedIndices()
        {
            if (_start == -1 || _end == -1) { return Enumerable.Empty<int>(); }

            // The range is inclusive; e.g. 2 to 5 yields 2, 3, 4, 5.
            return Enumerable.Range(_start, _end - _start + 1);
        }

        public bool IsSelected(int index)
        {
            if (index < 0) { return false; }
            // With an empty selection both bounds are -1, so no non-negative index is selected.
            return _start <= index && index <= _end;
        }

        public void SetSelectionTo(int index)
        {
            SetNewRange(index, index);
        }

        public void ExpandRangeToInclude(int index)
        {
            // An empty selection starts a one-item range instead of spanning from -1.
            if (_start == -1 || _end == -1)
            {
                SetNewRange(index, index);
            }
            else
            {
                // The range grows but never shrinks; e.g. 3..5 with index 1 becomes 1..5, while
                // index 4 leaves it unchanged and raises nothing.
                var newStart = Math.Min(_start, index);
                var newEnd = Math.Max(_end, index);
                SetNewRange(newStart, newEnd);
            }
        }

        private void SetNewRange(int start, int end)
        {
            if (_start != start || _end != end)
            {
                _start = start;
                _end = end;
                _selectionChanged.OnNext(System.Reactive.Unit.Default);
            }
        }
    }
}
