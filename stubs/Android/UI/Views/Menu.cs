// Stands in for Android's menus: IMenu and IMenuItem, and MenuInflater filling a menu from the app's menu XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }
		int GroupId { get; }
		string Title { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		bool IsChecked { get; }
		IMenuItem SetIcon(int iconRes);
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetChecked(bool @checked);
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
		int Size();
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		IMenuItem Add(int groupId, int itemId, int order, string title);
		void SetGroupEnabled(int group, bool enabled);
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context _context;

		public MenuInflater(Context context)
		{
			_context = context;
		}

		/// <summary>Adds the items of Resources/menu/NAME.xml to the menu.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			var doc = AndroidStub.AppResources.LoadXml("menu", menuRes);
			// Only this stub's own menu can be filled; any other IMenu makes the cast throw. The
			// platform's MenuInflater fills any menu it is given.
			var target = (AndroidStub.MenuImpl)menu;
			foreach (var element in doc.Root.Elements())
				InflateElement(element, target, 0, null);
		}

		void InflateElement(XElement element, AndroidStub.MenuImpl menu, int groupId, string checkableBehavior)
		{
			var a = new AndroidStub.XmlAttributes(element);
			if (element.Name.LocalName == "group") {
				var id = a.GetId("id", 0);
				var behavior = a.Get("checkableBehavior");
				foreach (var child in element.Elements())
					InflateElement(child, menu, id, behavior);
				return;
			}
			if (element.Name.LocalName != "item")
				return;
			// The item's order is its place in the file, and android:orderInCategory is not read.
			// The platform orders items by that attribute and by their category.
			var item = menu.AddItem(groupId, a.GetId("id", 0), menu.Size(), a.GetText("title") ?? "");
			item.Checkable = a.GetBool("checkable", checkableBehavior != null && checkableBehavior != "none");
			item.ExclusiveCheck = checkableBehavior == "single";
			item.SetChecked(a.GetBool("checked", false));
			item.SetVisible(a.GetBool("visible", true));
			item.SetEnabled(a.GetBool("enabled", true));
			var icon = a.Get("icon");
			if (icon != null)
				item.Icon = icon;
			// Items of a nested <menu> join the parent menu directly here. On Android they form a
			// submenu that opens from this item.
			var sub = element.Element(element.Name.Namespace + "menu");
			if (sub != null)
				foreach (var child in sub.Elements())
					InflateElement(child, menu, groupId, checkableBehavior);
		}
	}
}

namespace AndroidStub
{
	using Android.Views;

	/// <summary>The stand-in's menu: an ordered list of items.</summary>
	sealed class MenuImpl : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

		public int Size()
		{
			return Items.Count;
		}

		public IMenuItem GetItem(int index)
		{
			return Items[index];
		}

		public IMenuItem FindItem(int id)
		{
			return Items.FirstOrDefault(x => x.ItemId == id);
		}

		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			return AddItem(groupId, itemId, order, title);
		}

		internal MenuItemImpl AddItem(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItemImpl(this, groupId, itemId, order, title);
			var index = Items.FindIndex(x => x.Order > order);
			if (index < 0)
				Items.Add(item);
			else
				Items.Insert(index, item);
			return item;
		}

		public void SetGroupEnabled(int group, bool enabled)
		{
			foreach (var item in Items.Where(x => x.GroupId == group))
				item.SetEnabled(enabled);
		}

		/// <summary>An item by id name, title or position, as the console names it.</summary>
		internal MenuItemImpl Find(string name)
		{
			return Items.FirstOrDefault(x => string.Equals(AppResources.IdName(x.ItemId), name, StringComparison.OrdinalIgnoreCase))
				?? Items.FirstOrDefault(x => string.Equals(x.Title, name, StringComparison.OrdinalIgnoreCase));
		}

		internal string Describe(bool showIcons)
		{
			var parts = Items.Where(x => x.IsVisible).Select(x => x.Describe(showIcons));
			return "[" + string.Join("; ", parts) + "]";
		}
	}

	sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		readonly MenuImpl _menu;

		internal MenuItemImpl(MenuImpl menu, int groupId, int itemId, int order, string title)
		{
			_menu = menu;
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
			Title = title;
			IsVisible = true;
			IsEnabled = true;
		}

		public int ItemId { get; private set; }
		public int GroupId { get; private set; }
		internal int Order { get; private set; }
		public string Title { get; private set; }
		public bool IsVisible { get; private set; }
		public bool IsEnabled { get; private set; }
		public bool IsChecked { get; private set; }
		internal bool Checkable { get; set; }
		internal bool ExclusiveCheck { get; set; }
		internal string Icon { get; set; }

		public IMenuItem SetIcon(int iconRes)
		{
			Icon = "@drawable/" + AppResources.NameOf(iconRes);
			return this;
		}

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetEnabled(bool enabled)
		{
			IsEnabled = enabled;
			return this;
		}

		public IMenuItem SetChecked(bool @checked)
		{
			if (@checked && ExclusiveCheck)
				foreach (var other in _menu.Items.Where(x => x.GroupId == GroupId && x.ExclusiveCheck))
					other.IsChecked = false;
			IsChecked = @checked;
			return this;
		}

		internal string Describe(bool showIcon)
		{
			var text = AppResources.IdName(ItemId) + " \"" + Title + "\"";
			if (showIcon && Icon != null)
				text += " icon=" + Icon.Substring(Icon.IndexOf('/') + 1);
			if (IsChecked)
				text += " checked";
			if (!IsEnabled)
				text += " disabled";
			return text;
		}
	}
}
