/*
 * Build-time settings for this edition of the app: feature flags, display names, colours, resource
 * ids, asset paths and service keys, all fixed as constants or static read-only values.
 */
using Android.Graphics;

namespace AnimateItMobile.Droid
{
    public class AppSkuConstants
    {
        /// <summary>
        /// As a const, its value is compiled into every caller, so changing it means rebuilding
        /// those callers.
        /// </summary>
        public const bool IsUnlocked = false;
        public const string UnlockedSuffix = "";
        private const string AppNameSuffix = "";

        public static readonly Color HeaderColor = new Color(0x6f, 0xd7, 0xe2);
        public static readonly Color TimelineColor = new Color(0x72, 0xc4, 0xcc);

        public const bool IsDebuggable = false;
        public const string AppName = "Animate It";
        public const string MainScreenTitle = "Animate It";
        public const string IconId = "@drawable/ic_app_animate_it";
        public const int BuyIcon = 2130837620;
        public const int EmptyProjectPosterImage = 2130837638;
        public const string ProjectsDir = "Animate It Projects";
        public const bool PromptForRating = true;
        /// <summary>
        /// The {0:00} format pads the frame index to two digits, so index 7 names the asset ending
        /// "ai_watermark 07.jpg".
        /// </summary>
        public const string PreambleWatermarkPathPattern = "AnimateItMobile.Droid.AssetsDotNet.ai_watermark.ai_watermark {0:00}.jpg";
        public const int PreambleFrameCount = 50;
        public const string MobileCenterId = "YOUR_MOBILE_CENTER_APP_ID";

        public const string  GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    }
}
