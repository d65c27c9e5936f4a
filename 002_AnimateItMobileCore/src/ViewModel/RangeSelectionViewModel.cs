/*
 * Adds range selection over a reactive source list by forwarding selection operations to a
 * RangeSelectionTracker. Any change to the source list clears the selection, since stored indices
 * could then point at different items. IsSelected gives each caller an observable of one item's
 * selected state.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel
{
    public class RangeSelectionViewModel<T> : ReactiveObject
    {
        private readonly IReactiveNotifyCollectionChanged<T> _sourceList;

        public IObservable<System.Reactive.Unit> SelectionChanged { get { return _tracker.SelectionChanged; } }

        private readonly RangeSelectionTracker _tracker = new RangeSelectionTracker();

        public RangeSelectionViewModel(IReactiveNotifyCollectionChanged<T> sourceList)
        {
            _sourceList = sourceList;
            _sourceList.Changed.Subscribe(x => { this.ClearSelection(); });
        }

        public void ClearSelection()
        {
            _tracker.Clear();
        }

        public IEnumerable<int> GetSelectedIndices()
        {
            return _tracker.GetSelectedIndices();
        }

        public void SetSelectionTo(int index)
        {
            _tracker.SetSelectionTo(index);
        }

        public void ExpandRangeToInclude(int index)
        {
            _tracker.ExpandRangeToInclude(index);
        }

        /// <summary>
        /// getIndex is evaluated again on each selection change, so an item whose position moves is
        /// checked at its current index.
        /// </summary>
        public IObservable<bool> IsSelected(Func<int> getIndex)
        {
            return Observable.Create<bool>(observer =>
            {
                bool curValue = _tracker.IsSelected(getIndex());

                // Emits the current state at once, then again only when this item's state flips,
                // not on every selection change.
                observer.OnNext(curValue);

                var d = _tracker.SelectionChanged.Subscribe(x =>
                {
                    var newValue = _tracker.IsSelected(getIndex());
                    if (newValue != curValue)
                    {
                        curValue = newValue;
                        observer.OnNext(curValue);
                    }
                });

                // Disposing the subscription detaches it from the tracker.
                return () => { d.Dispose(); };
            });
        }
    }
}
