/*
 * Times a block of code. Start begins a stopwatch and returns a disposable; disposing it stops the
 * watch and passes the elapsed time to the callback. StartPrint writes that time to the console
 * with a tag, so it fits a using block.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;

namespace AnimateItMobile.Core.Util
{
    public static class CodeTimer
    {
        public static IDisposable Start(Action<TimeSpan> onComplete)
        {
            var sw = new Stopwatch();
            sw.Start();
            return Disposable.Create(() =>
            {
                sw.Stop();
                onComplete(sw.Elapsed);
            });
        }

        public static IDisposable StartPrint(string tag)
        {
            return Start(x => Console.WriteLine("CodeTimer {0} completed in {1}", tag, x));
        }
    }
}
