/*
 * A purchase screen for the full version. It is a swipeable pager of five fixed layout pages, with
 * a row of dot indicators, a back button and a buy button. The buy button gets its label and click
 * handler only inside the callback given to BillingApi. The screen closes itself once
 * OnIsUpgradedChanged reports true. InitPips builds the dot array once, sized from the adapter's
 * count, and PageScrolled events then recolour it through SetActivePage. The billing object is
 * disposed in OnDestroy.
 */
using System;
using System.Reactive.Linq;
using AnimateItMobile.Droid.Billing;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.UI.Helpers;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using ReactiveUI;
using Splat;

namespace AnimateItMobile.Droid.UI.Activities
{
    [Activity(Label = "BuyUpgradeActivity")]
    public class BuyUpgradeActivity : ReactiveAppCompatActivity
    {
        /// <summary>
        /// Sizes are in dp and converted to pixels in InitPips, so the dots keep the same physical
        /// size on any screen density.
        /// </summary>
        private const int PipSizeDp = 15;
        private const int PipMarginDp = 10;
        private static readonly Color BasePipColor = new Color(64, 64, 64);
        private static readonly Color SelectedPipColor = new Color(168, 168, 168);

        /// <summary>
        /// Pages are inflated when the pager asks for them and removed when it drops them. The
        /// inflated view itself is the key object returned to the pager.
        /// </summary>
        private class BuyScreenAdapter: PagerAdapter
        {
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var mView = Android.Views.LayoutInflater.From(container.Context).Inflate(
                    ResourceIdForPage(position), null);

                // The pager expects InstantiateItem to add the page to the container itself, so
                // without this line the page would never be shown.
                container.AddView(mView);

                return mView;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((Android.Views.View)objectValue);
            }

            public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue)
            {
                // This works because InstantiateItem returns the view as its key.
                return objectValue.Equals(view);
            }

            /// <summary>
            /// Must match the cases in ResourceIdForPage. Any count above 5 would make the pager
            /// ask for a page that throws an ArgumentException.
            /// </summary>
            public override int Count => 5;

            private static int ResourceIdForPage(int index)
            {
                switch (index)
                {
                    case 0:
                        return Resource.Layout.buy_screen_1;
                    case 1:
                        return Resource.Layout.buy_screen_2;
                    case 2:
                        return Resource.Layout.buy_screen_3;
                    case 3:
                        return Resource.Layout.buy_screen_4;
                    case 4:
                        return Resource.Layout.buy_screen_5;
                    default:
                        throw new ArgumentException("index is out of range in ResourceIdForPage", nameof(index));
                }
            }
        }

        public Button BackButton { get; set; }
        public Button BuyButton { get; set; }
        public RelativeLayout BuyScreenFooter { get; set; }
        public ViewPager BuyScreenViewPager { get; set; }
        public LinearLayout BuyScreenPipContainer { get; set; }

        BillingApi billingApi;

        ShapeDrawable[] pips;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActivityHelpers.MakeFullscreen(Window);
            this.MakeLandscape();

            var dataLayer = ((AnimationApp)Application).DataLayer;
            SetContentView(Resource.Layout.activity_buy_upgrade);
            this.WireUpControls();

            BuyScreenFooter.Background = new ColorDrawable(AppSkuConstants.HeaderColor);
            BackButton.Click += (s, args) => Finish();

            // Until this callback runs, the buy button has no handler from this code and keeps its
            // layout text.
            billingApi = new BillingApi(this, () =>
            {
                BuyButton.Text = this.billingApi.GetFullVersionText();
                BuyButton.Click += (s, args) => this.billingApi.PurchaseFullVersion();
            });

            // Once the upgrade is reported as done, the screen closes, for example right after a
            // successful purchase.
            this.OnIsUpgradedChanged(x => { if (x) Finish(); });

            BuyScreenViewPager.Adapter = new BuyScreenAdapter();

            // The pips must exist before any PageScrolled event, because SetActivePage indexes
            // into the array.
            InitPips(BuyScreenViewPager.Adapter.Count);
            // Position is the page currently at the left while a swipe is in progress, so the
            // highlight changes as the swipe passes each page.
            BuyScreenViewPager.PageScrolled += (s, args) => SetActivePage(args.Position);
        }

        private void InitPips(int count)
        {
            var length = this.DpToPixels(PipSizeDp);
            var margin = this.DpToPixels(PipMarginDp);
            pips = new ShapeDrawable[count];

            for (int i = 0; i < count; ++i)
            {
                OvalShape oval = new OvalShape();
                pips[i] = new ShapeDrawable(oval);
                pips[i].Paint.Color = BasePipColor;
                pips[i].SetIntrinsicWidth(length);
                pips[i].SetIntrinsicHeight(length);

                var image = new ImageView(this);
                image.SetImageDrawable(pips[i]);
                // Each dot takes its size plus the right margin across the row.
                image.LayoutParameters = new LinearLayout.LayoutParams(length, length)
                {
                    RightMargin = margin
                };

                BuyScreenPipContainer.AddView(image);
            }
        }

        /// <summary>
        /// Resets every dot to the base colour, then lights only the one at index. InvalidateSelf
        /// is needed because changing a Paint colour does not by itself redraw the drawable.
        /// </summary>
        private void SetActivePage(int index)
        {
            foreach (var pip in pips)
            {
                pip.Paint.Color = BasePipColor;
                pip.InvalidateSelf();
            }

            pips[index].Paint.Color = SelectedPipColor;
            pips[index].InvalidateSelf();
        }

        protected override void OnDestroy()
        {
            // The billing object is released before the base class tears down the activity.
            this.billingApi.Dispose();
            base.OnDestroy();
        }
    }
}
