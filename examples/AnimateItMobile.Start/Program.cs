// Starts the app on the stand-in Android device: commands come one a line on standard input, answers go to standard output.
using System;

AndroidStub.DeviceHost.Run(typeof(AnimateItMobile.Droid.AnimationApp).Assembly, Console.In, Console.Out);
Environment.Exit(0);
