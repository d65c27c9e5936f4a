// Stands in for ReactiveUI 6's view bindings on Android: OneWayBind (with a selector), Bind (with an optional signal of view changes) and BindCommand (Click runs the command, Enabled follows CanExecute).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.Views;
using Android.Widget;

namespace ReactiveUI
{
	public static class PropertyBindingMixins
	{
		/// <summary>Sets the view's property from the view model's, now and on each change.</summary>
		public static IDisposable OneWayBind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel,
			Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty)
			where TViewModel : class
			where TView : IViewFor
		{
			var target = new MemberChain(viewProperty);
			return WhenViewModelValue(view, vmProperty).Subscribe(x => target.Set(view, Convert(x, typeof(TVProp))));
		}

		/// <summary>Sets the view's property from the selector's answer for the view model's property.</summary>
		public static IDisposable OneWayBind<TViewModel, TView, TProp, TOut>(this TView view, TViewModel viewModel,
			Expression<Func<TViewModel, TProp>> vmProperty, Expression<Func<TView, TOut>> viewProperty, Func<TProp, TOut> selector)
			where TViewModel : class
			where TView : IViewFor
		{
			var target = new MemberChain(viewProperty);
			return WhenViewModelValue(view, vmProperty).Subscribe(x => target.Set(view, selector(x)));
		}

		/// <summary>
		/// Two-way: the view takes the view model's value now and on each change; the view model
		/// takes the view's value whenever the view changes it (its change event, or the given signal).
		/// </summary>
		public static IDisposable Bind<TViewModel, TView, TVMProp, TVProp>(this TView view, TViewModel viewModel,
			Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty)
			where TViewModel : class
			where TView : IViewFor
		{
			return Bind(view, viewModel, vmProperty, viewProperty, DefaultViewChanges(view, new MemberChain(viewProperty)));
		}

		public static IDisposable Bind<TViewModel, TView, TVMProp, TVProp, TDontCare>(this TView view, TViewModel viewModel,
			Expression<Func<TViewModel, TVMProp>> vmProperty, Expression<Func<TView, TVProp>> viewProperty, IObservable<TDontCare> signalViewUpdate)
			where TViewModel : class
			where TView : IViewFor
		{
			var target = new MemberChain(viewProperty);
			var source = new MemberChain(vmProperty);
			var toView = WhenViewModelValue(view, vmProperty).Subscribe(x => {
				var value = Convert(x, typeof(TVProp));
				if (!Equals(target.Get(view), value))
					target.Set(view, value);
			});
			var toViewModel = signalViewUpdate.Subscribe(_ => {
				var vm = view.ViewModel;
				if (vm == null)
					return;
				var value = Convert(target.Get(view), typeof(TVMProp));
				if (!Equals(source.Get(vm), value))
					source.Set(vm, value);
			});
			return new CompositeDisposable(toView, toViewModel);
		}

		/// <summary>The view model's property seen from the view: follows a new ViewModel too.</summary>
		static IObservable<TProp> WhenViewModelValue<TView, TViewModel, TProp>(TView view, Expression<Func<TViewModel, TProp>> vmProperty)
		{
			return view.WhenAnyValue(ViewModelChain.From<TView, TViewModel, TProp>(vmProperty));
		}

		/// <summary>The change event of the widget property at the end of the chain (text, checked, progress).</summary>
		static IObservable<Unit> DefaultViewChanges(object view, MemberChain chain)
		{
			var owner = chain.Owner(view);
			switch (owner) {
				case TextView text when chain.Name == "Text":
					return Observable.FromEventPattern<global::Android.Text.TextChangedEventArgs>(h => text.TextChanged += h, h => text.TextChanged -= h).Select(_ => Unit.Default);
				case CompoundButton button when chain.Name == "Checked":
					return Observable.FromEventPattern<CompoundButton.CheckedChangeEventArgs>(h => button.CheckedChange += h, h => button.CheckedChange -= h).Select(_ => Unit.Default);
				case SeekBar bar when chain.Name == "Progress":
					return Observable.FromEventPattern<SeekBar.ProgressChangedEventArgs>(h => bar.ProgressChanged += h, h => bar.ProgressChanged -= h).Select(_ => Unit.Default);
				default:
					throw new ArgumentException("Can't find a change event for " + chain.Name + " on " + (owner == null ? "null" : owner.GetType().Name));
			}
		}

		/// <summary>Numbers and text convert into one another; other values pass as they are.</summary>
		static object Convert(object value, Type to)
		{
			if (value == null || to.IsInstanceOfType(value))
				return value;
			if (to == typeof(string))
				return System.Convert.ToString(value, CultureInfo.CurrentCulture);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(to) && !to.IsEnum)
				return System.Convert.ChangeType(value, to, CultureInfo.CurrentCulture);
			return value;
		}
	}

	public static class CommandBinder
	{
		/// <summary>The control's Click runs the command when it can execute; the control is enabled while it can.</summary>
		public static IDisposable BindCommand<TView, TViewModel, TProp, TControl>(this TView view, TViewModel viewModel,
			Expression<Func<TViewModel, TProp>> propertyName, Expression<Func<TView, TControl>> controlName)
			where TViewModel : class
			where TView : class, IViewFor<TViewModel>
			where TProp : ICommand
		{
			var control = new MemberChain(controlName).Get(view) as View;
			if (control == null)
				throw new ArgumentException("No view to bind the command to: " + controlName);
			var binding = new SerialDisposable();
			var subscription = view.WhenAnyValue(ViewModelChain.From<TView, TViewModel, TProp>(propertyName)).Subscribe(command => binding.Disposable = Bind(command, control));
			return new CompositeDisposable(subscription, binding);
		}

		static IDisposable Bind(ICommand command, View control)
		{
			if (command == null)
				return Disposable.Empty;
			EventHandler click = (s, e) => {
				if (command.CanExecute(null))
					command.Execute(null);
			};
			EventHandler canExecuteChanged = (s, e) => control.Enabled = command.CanExecute(null);
			control.Enabled = command.CanExecute(null);
			control.Click += click;
			command.CanExecuteChanged += canExecuteChanged;
			return Disposable.Create(() => {
				control.Click -= click;
				command.CanExecuteChanged -= canExecuteChanged;
			});
		}
	}

	/// <summary>Turns vm => vm.A.B into view => view.ViewModel.A.B, so the chain follows the view's ViewModel.</summary>
	static class ViewModelChain
	{
		internal static Expression<Func<TView, TProp>> From<TView, TViewModel, TProp>(Expression<Func<TViewModel, TProp>> vmProperty)
		{
			var viewParameter = Expression.Parameter(typeof(TView), "view");
			Expression viewModel = Expression.Property(viewParameter, ViewModelProperty(typeof(TView)));
			if (viewModel.Type != typeof(TViewModel))
				viewModel = Expression.Convert(viewModel, typeof(TViewModel));
			var body = new Swap(vmProperty.Parameters[0], viewModel).Visit(vmProperty.Body);
			return Expression.Lambda<Func<TView, TProp>>(body, viewParameter);
		}

		static PropertyInfo ViewModelProperty(Type viewType)
		{
			for (var t = viewType; t != null; t = t.BaseType) {
				var property = t.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null)
					return property;
			}
			return typeof(IViewFor).GetProperty("ViewModel");
		}

		sealed class Swap : ExpressionVisitor
		{
			readonly ParameterExpression _from;
			readonly Expression _to;

			internal Swap(ParameterExpression from, Expression to)
			{
				_from = from;
				_to = to;
			}

			protected override Expression VisitParameter(ParameterExpression node)
			{
				return node == _from ? _to : base.VisitParameter(node);
			}
		}
	}

	/// <summary>A chain of fields and properties (x => x.A.B.C) read and written by reflection.</summary>
	sealed class MemberChain
	{
		readonly List<MemberInfo> _members = new List<MemberInfo>();

		internal MemberChain(LambdaExpression expression)
		{
			var body = expression.Body;
			while (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
				body = unary.Operand;
			while (body is MemberExpression member) {
				_members.Insert(0, member.Member);
				body = member.Expression;
			}
			if (!(body is ParameterExpression))
				throw new NotSupportedException("Only property chains are supported: " + expression);
		}

		internal string Name {
			get { return _members.Count == 0 ? null : _members[_members.Count - 1].Name; }
		}

		/// <summary>The object whose member ends the chain.</summary>
		internal object Owner(object root)
		{
			var current = root;
			for (int i = 0; i < _members.Count - 1 && current != null; i++)
				current = Read(_members[i], current);
			return current;
		}

		internal object Get(object root)
		{
			if (_members.Count == 0)
				return root;
			var owner = Owner(root);
			return owner == null ? null : Read(_members[_members.Count - 1], owner);
		}

		internal void Set(object root, object value)
		{
			var owner = Owner(root);
			if (owner == null)
				return;
			var last = _members[_members.Count - 1];
			if (last is PropertyInfo property)
				property.SetValue(owner, value);
			else
				((FieldInfo)last).SetValue(owner, value);
		}

		static object Read(MemberInfo member, object source)
		{
			return member is PropertyInfo property ? property.GetValue(source) : ((FieldInfo)member).GetValue(source);
		}
	}
}
