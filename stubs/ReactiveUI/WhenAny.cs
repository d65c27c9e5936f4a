// Stands in for ReactiveUI 6's WhenAnyValue and ObservableForProperty over property chains.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;

namespace ReactiveUI
{
	public interface IObservedChange<out TSender, out TValue>
	{
		TValue Value { get; }
	}

	public class ObservedChange<TSender, TValue> : IObservedChange<TSender, TValue>
	{
		public ObservedChange(TValue value)
		{
			Value = value;
		}

		public TValue Value { get; private set; }
	}

	public static class WhenAnyMixin
	{
		/// <summary>
		/// The chain's current value on subscribe, then each new value. Every object along the
		/// chain that raises PropertyChanged is watched, so `x => x.ViewModel.FrameNumber` follows
		/// a new ViewModel too. Nothing is emitted while a link of the chain is null.
		/// </summary>
		public static IObservable<TRet> WhenAnyValue<TSender, TRet>(this TSender This, Expression<Func<TSender, TRet>> property1)
		{
			return ObserveChain(This, property1).Select(x => (TRet)x).DistinctUntilChanged();
		}

		public static IObservable<Tuple<T1, T2>> WhenAnyValue<TSender, T1, T2>(this TSender This, Expression<Func<TSender, T1>> property1, Expression<Func<TSender, T2>> property2)
		{
			return This.WhenAnyValue(property1).CombineLatest(This.WhenAnyValue(property2), Tuple.Create);
		}

		/// <summary>
		/// Changes of the chain's value; skipInitial false also gives the current value first.
		/// Only after-change notification is supported.
		/// </summary>
		public static IObservable<IObservedChange<TSender, TValue>> ObservableForProperty<TSender, TValue>(this TSender This, Expression<Func<TSender, TValue>> property, bool beforeChange = false, bool skipInitial = true)
		{
			if (beforeChange)
				throw new NotSupportedException("beforeChange");
			var values = This.WhenAnyValue(property);
			if (skipInitial)
				values = values.Skip(1);
			return values.Select(x => (IObservedChange<TSender, TValue>)new ObservedChange<TSender, TValue>(x));
		}

		static IObservable<object> ObserveChain(object root, LambdaExpression expression)
		{
			var chain = new List<MemberInfo>();
			var body = expression.Body;
			while (body is UnaryExpression unary && body.NodeType == ExpressionType.Convert)
				body = unary.Operand;
			while (body is MemberExpression member) {
				chain.Insert(0, member.Member);
				body = member.Expression;
			}
			if (!(body is ParameterExpression))
				throw new NotSupportedException("Only property chains are supported: " + expression);
			return Observable.Create<object>(observer => Observe(root, chain, 0, observer));
		}

		static IDisposable Observe(object source, List<MemberInfo> chain, int index, IObserver<object> observer)
		{
			if (source == null)
				return Disposable.Empty;
			var member = chain[index];
			var rest = new SerialDisposable();
			Action read = () => {
				var value = member is PropertyInfo p ? p.GetValue(source) : ((FieldInfo)member).GetValue(source);
				if (index == chain.Count - 1)
					observer.OnNext(value);
				else
					rest.Disposable = Observe(value, chain, index + 1, observer);
			};
			var watch = Disposable.Empty;
			if (source is INotifyPropertyChanged npc) {
				PropertyChangedEventHandler handler = (s, e) => {
					if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member.Name)
						read();
				};
				npc.PropertyChanged += handler;
				watch = Disposable.Create(() => npc.PropertyChanged -= handler);
			}
			read();
			return new CompositeDisposable(watch, rest);
		}
	}
}
