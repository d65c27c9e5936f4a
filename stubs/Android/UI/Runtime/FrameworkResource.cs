// Stands in for the framework's Android.Resource class: the built-in ids and layouts the app names (text1, select_dialog_item), with their real values.
using System;

namespace Android
{
	public sealed class Resource
	{
		/// <summary>
		/// Only these few framework ids exist here; Xamarin.Android's Android.Resource.Id and
		/// Layout define many more, so other framework names resolve to null.
		/// </summary>
		public sealed class Id
		{
			public const int Content = 16908290;
			public const int Message = 16908299;
			public const int Text1 = 16908308;
			public const int Title = 16908310;
			public const int Button1 = 16908313;
			public const int Button2 = 16908314;
			public const int Button3 = 16908315;
			public const int List = 16908298;
		}

		public sealed class Layout
		{
			public const int SelectDialogItem = 17367057;
		}

		internal static string NameOf(int id)
		{
			switch (id) {
				case Id.Content: return "content";
				case Id.Message: return "message";
				case Id.Text1: return "text1";
				case Id.Title: return "title";
				case Id.Button1: return "button1";
				case Id.Button2: return "button2";
				case Id.Button3: return "button3";
				case Id.List: return "list";
				case Layout.SelectDialogItem: return "select_dialog_item";
				default: return null;
			}
		}

		internal static int? IdOf(string type, string name)
		{
			for (int id = Id.Content; id <= Id.Button3; id++)
				if (type == "id" && NameOf(id) == name)
					return id;
			if (type == "layout" && name == "select_dialog_item")
				return Layout.SelectDialogItem;
			return null;
		}
	}
}
