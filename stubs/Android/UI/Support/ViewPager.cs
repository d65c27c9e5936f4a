// Stands in for the support library's ViewPager and PagerAdapter: the current page and its neighbours are instantiated, PageScrolled follows page changes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }

		public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

		public abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue);

		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue);
	}

	public class ViewPager : ViewGroup
	{
		PagerAdapter _adapter;
		int _current;
		bool _firstLayout = true;
		readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();

		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public PagerAdapter Adapter {
			get { return _adapter; }
			set {
				if (_adapter != null)
					foreach (var item in _items.ToArray())
						_adapter.DestroyItem(this, item.Key, item.Value);
				_items.Clear();
				_adapter = value;
				_current = 0;
				_firstLayout = true;
				RequestLayout();
			}
		}

		public event EventHandler<PageScrolledEventArgs> PageScrolled;

		/// <summary>Goes to a page (the console's `swipe ID N`): instantiates it and its neighbours, reports it scrolled in.</summary>
		internal void SetCurrentItem(int item)
		{
			if (_adapter == null || _adapter.Count == 0)
				return;
			item = Math.Max(0, Math.Min(_adapter.Count - 1, item));
			_current = item;
			Populate();
			// PageScrolled fires once, with zero offset, for the page it lands on. The support
			// library's pager reports each scroll step as the page moves and also raises
			// PageSelected, which this stub does not have.
			PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
		}

		void Populate()
		{
			// Only InstantiateItem and DestroyItem are called. The support library's pager also
			// brackets each update with the adapter's StartUpdate and FinishUpdate and calls
			// SetPrimaryItem for the current page.
			var wanted = Enumerable.Range(_current - 1, 3).Where(p => p >= 0 && p < _adapter.Count).ToList();
			foreach (var item in _items.Where(i => !wanted.Contains(i.Key)).ToArray()) {
				_adapter.DestroyItem(this, item.Key, item.Value);
				_items.Remove(item.Key);
			}
			foreach (var position in wanted)
				if (!_items.ContainsKey(position))
					_items[position] = _adapter.InstantiateItem(this, position);
		}

		internal override void OnStandInLayout()
		{
			if (_adapter == null || !_firstLayout)
				return;
			_firstLayout = false;
			SetCurrentItem(_current);
		}

		/// <summary>Only the current page shows.</summary>
		internal bool IsPageShown(Android.Views.View child)
		{
			return _adapter != null && _items.TryGetValue(_current, out var item) && _adapter.IsViewFromObject(child, item);
		}

		internal override void Describe(List<string> parts)
		{
			if (_adapter != null)
				parts.Add("page=" + _current + "/" + _adapter.Count);
			base.Describe(parts);
		}

		public class PageScrolledEventArgs : EventArgs
		{
			public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
			{
				Position = position;
				PositionOffset = positionOffset;
				PositionOffsetPixels = positionOffsetPixels;
			}

			public int Position { get; private set; }
			public float PositionOffset { get; private set; }
			public int PositionOffsetPixels { get; private set; }
		}
	}
}
