using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ReactiveUI;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    public static class IReactiveObjectExtensionsCopy
    {
        /// <summary>
        /// Sets the field and raises PropertyChanging before and PropertyChanged after, only when
        /// the new value differs from the old one.
        /// </summary>
        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj reactiveObject, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
            where TObj : IReactiveObject
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
                return newValue;

            reactiveObject.RaisePropertyChanging(new ReactiveUI.PropertyChangingEventArgs(propertyName));
            backingField = newValue;
            reactiveObject.RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
            return newValue;
        }
    }
}
