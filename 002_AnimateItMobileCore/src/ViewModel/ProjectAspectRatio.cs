/*
 * Enum of two aspect ratio choices, Standard and Wide, numbered 0 and 1 in declaration order.
 */
using SQLite;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.Util;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive;

namespace AnimateItMobile.Core.ViewModel
{
    public enum ProjectAspectRatio
    {
        Standard,
        Wide
    }
}
