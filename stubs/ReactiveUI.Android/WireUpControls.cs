// Stands in for ReactiveUI 6's WireUpControls: fills each view property of an activity with the view of the same id name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;

namespace ReactiveUI
{
	public static class ControlFetcherMixin
	{
		static readonly Dictionary<Assembly, Dictionary<string, int>> _ids = new Dictionary<Assembly, Dictionary<string, int>>();

		/// <summary>
		/// Sets every public property whose type is a View subclass to FindViewById of the
		/// Resource.Id field of the same name (without regard to case).
		/// </summary>
		public static void WireUpControls(this Activity This)
		{
			var ids = IdsOf(This.GetType().Assembly);
			foreach (var member in This.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType.IsSubclassOf(typeof(View)) && p.CanWrite)) {
				try {
					var view = This.FindViewById(ids[member.Name.ToLowerInvariant()]);
					if (view != null && !member.PropertyType.IsInstanceOfType(view))
						throw new InvalidCastException(view.GetType().FullName + " cannot be cast to " + member.PropertyType.FullName);
					member.SetValue(This, view);
				} catch (Exception ex) {
					throw new MissingFieldException("Failed to wire up the Property " + member.Name + " to a View in your layout with a corresponding identifier", ex);
				}
			}
		}

		static Dictionary<string, int> IdsOf(Assembly assembly)
		{
			lock (_ids) {
				if (_ids.TryGetValue(assembly, out var ids))
					return ids;
				var resource = assembly.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
				ids = resource.GetNestedType("Id").GetFields(BindingFlags.Public | BindingFlags.Static)
					.ToDictionary(f => f.Name.ToLowerInvariant(), f => (int)f.GetValue(null));
				_ids[assembly] = ids;
				return ids;
			}
		}
	}
}
