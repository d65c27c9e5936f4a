// Stands in for Android.Views.LayoutInflater: builds views from the app's layout XML (Resources/layout/NAME.xml), each element's class made through its (Context, IAttributeSet) constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly string[] PlainNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };
		/// <summary>
		/// Resolved names are cached and matched without regard to case here; the platform inflater
		/// matches class names exactly.
		/// </summary>
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		readonly Context _context;

		LayoutInflater(Context context)
		{
			_context = context;
		}

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		/// <summary>
		/// Builds the layout. With a root and attachToRoot the views are added to it and the root is returned;
		/// with a root only, the top view gets the root's kind of layout params.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			if (resource == Android.Resource.Layout.SelectDialogItem)
				return Finish(new Android.Widget.TextView(_context) { Id = Android.Resource.Id.Text1 }, null, root, attachToRoot);
			var doc = AndroidStub.AppResources.LoadXml("layout", resource);
			var element = doc.Root;
			if (element.Name.LocalName == "merge") {
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren(element, root);
				return root;
			}
			var attrs = new AndroidStub.XmlAttributes(element);
			var view = CreateView(element, attrs);
			if (view is ViewGroup group)
				InflateChildren(element, group);
			return Finish(view, attrs, root, attachToRoot);
		}

		static View Finish(View view, IAttributeSet attrs, ViewGroup root, bool attachToRoot)
		{
			if (root == null)
				return view;
			var lp = attrs == null ? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) : root.GenerateLayoutParams(attrs);
			if (!attachToRoot) {
				view.LayoutParameters = lp;
				return view;
			}
			root.AddView(view, lp);
			return root;
		}

		void InflateChildren(XElement parentElement, ViewGroup parent)
		{
			foreach (var element in parentElement.Elements()) {
				var attrs = new AndroidStub.XmlAttributes(element);
				if (element.Name.LocalName == "include") {
					var layout = AndroidStub.AppResources.Reference(attrs.Get("layout"));
					if (layout == null)
						throw new InflateException("You must specify a valid layout reference in <include />");
					var included = Inflate(layout.Value, parent, false);
					var id = attrs.GetId("id", View.NoId);
					if (id != View.NoId)
						included.Id = id;
					if (attrs.Get("layout_width") != null)
						included.LayoutParameters = parent.GenerateLayoutParams(attrs);
					parent.AddView(included);
					continue;
				}
				// Only <include> and <merge> get special handling. The platform inflater also
				// handles <requestFocus>, <tag> and <blink>, which here would be looked up as view
				// classes and fail with an InflateException.
				var view = CreateView(element, attrs);
				if (view is ViewGroup group)
					InflateChildren(element, group);
				parent.AddView(view, parent.GenerateLayoutParams(attrs));
			}
		}

		View CreateView(XElement element, AndroidStub.XmlAttributes attrs)
		{
			var name = element.Name.LocalName;
			if (name == "view")
				name = attrs.Get("class") ?? name;
			var type = FindType(name);
			if (type == null)
				throw new InflateException("Binary XML: Error inflating class " + name);
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
			if (ctor == null)
				throw new InflateException("Binary XML: Error inflating class " + name + ": no (Context, IAttributeSet) constructor");
			try {
				return (View)ctor.Invoke(new object[] { _context, attrs });
			} catch (TargetInvocationException e) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>
		/// A plain name (TextView) is a class of Android.Widget or Android.Views; a dotted name is
		/// the class of that full name in the stand-in or the app, the namespace matched without case.
		/// </summary>
		static Type FindType(string name)
		{
			lock (_types) {
				if (_types.TryGetValue(name, out var cached))
					return cached;
				var stub = typeof(View).Assembly;
				var app = AndroidStub.AppResources.App;
				Type found;
				if (name.Contains('.')) {
					var assemblies = new[] { stub, app }.Where(a => a != null).Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct();
					found = assemblies.SelectMany(SafeTypes).FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
				} else {
					found = PlainNamespaces.Select(ns => stub.GetType(ns + "." + name)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
				}
				_types[name] = found;
				return found;
			}
		}

		static IEnumerable<Type> SafeTypes(Assembly assembly)
		{
			try {
				return assembly.GetTypes();
			} catch (ReflectionTypeLoadException e) {
				return e.Types.Where(t => t != null);
			}
		}
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message)
		{
		}
	}
}
