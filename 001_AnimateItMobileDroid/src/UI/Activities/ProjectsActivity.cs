/*
 * Launcher screen that lists projects from the app's data layer, lets the user create, select and
 * delete them, and opens a chosen clip in the clip editor. OnCreate builds the view model over the
 * shared DataAccessLayer and wires toolbar menu items to purchase, delete, problem-report,
 * log-send and about actions. It also binds the new-project button and the delete item to edit
 * mode. The list adapter exists only between OnResume and OnPause and is rebuilt each time around
 * a bitmap cache that lives until OnDestroy. Log actions dump logcat to a file under external
 * storage before starting a mail chooser.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;

using Android.Views;
using Android.Widget;
using AnimateItMobile.Core;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.ReactiveUIExtras;
using Android.Support.V7.App;
using System.IO;
using Java.IO;
using Java.Lang;
using ReactiveUI;

using ActionBar = Android.Support.V7.App.ActionBar;
using Android.Views.InputMethods;
using Java.Interop;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.Adapters;
using AnimateItMobile.Droid.UI.Popups;
using System.Linq.Expressions;
using System.Reactive;
using AnimateItMobile.Core.DataLayer;
using System.Runtime.CompilerServices;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;
using AuditApp.Android;

namespace AnimateItMobile.Droid.UI.Activities {
    /// <summary>
    /// MainLauncher makes this the activity started from the launcher icon.
    /// </summary>
    [Activity(Label = "Animate It", MainLauncher = true, Icon = "@drawable/ic_app_animate_it")]
    public class ProjectsActivity : ReactiveAppCompatActivity<ProjectsViewModel> {
        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);
            // Analytics and crash reporting start only when no debugger is attached, so debugging
            // sessions are not reported.
            if(!System.Diagnostics.Debugger.IsAttached) {
                MobileCenter.Start("YOUR_MOBILE_CENTER_APP_SECRET",
                       typeof(Analytics), typeof(Crashes));
            }
            AndroidPlaystoreAudit.Instance.Run(this);

            ActivityHelpers.MakeFullscreen(this.Window);
            this.MakeLandscape();
            System.Console.WriteLine("Screen size is " + this.GetSizeName());
            // The cache is shared by every adapter built in OnResume and is disposed only in
            // OnDestroy.
            this._bitmapCache = new BitmapCache(5);

            DataAccessLayer dataLayer = ((AnimationApp)Application).DataLayer;
            // The view model must exist before WireUpControls and the bindings below, which all
            // read ViewModel.
            this.ViewModel = new ProjectsViewModel(dataLayer);
            SetContentView(Resource.Layout.HomeScreenView);
            // WireUpControls fills the view properties in the IViewFor region from the inflated
            // layout, so it must follow SetContentView and precede any use of AppToolbar or
            // ProjectsListView.
            this.WireUpControls();


            // Menu items exist only after inflating, so the FindItem calls below depend on this
            // call.
            this.AppToolbar.InflateMenu(Resource.Menu.HomeScreenMenu);

            // AppToolbar is a toolbar android.support.v7.widget

            AppToolbar.Title = "Animate It";

            this.AppToolbar.Background = new ColorDrawable(AppSkuConstants.HeaderColor);

            DeleteButton = AppToolbar.Menu.FindItem(Resource.Id.ToolbarMenuItemDelete);


            UpgradeButton = this.AppToolbar.Menu.FindItem(Resource.Id.ToolbarMenuItemBuy);
            this.UpgradeButton.SetIcon(Resource.Drawable.upgrade_icon_small);
            // Item ids not matched by any case are ignored.
            this.AppToolbar.MenuItemClick += (s, args) => {
                switch (args.Item.ItemId) {
                    case Resource.Id.ToolbarMenuItemBuy:
                        InAppPurchaseHelpers.ShowBuyPageIfNeeded(this, "BuyHomeScreenUpgrade");
                        break;
                    case Resource.Id.ToolbarMenuItemDelete:
                        this.ShowDeletePrompt();
                        break;
                    case Resource.Id.ToolbarMenuReportProblem:
                        this.ReportProblem();
                        break;
                    case Resource.Id.ToolbarMenuSendLog:
                        this.SendLog();
                        break;
                    case Resource.Id.AboutClipabookItem:
                        new AboutPopupView(this);
                        break;

                }
                return;
            };

            // The unpurchase button exists only in billing testing mode and stays null otherwise,
            // which the upgrade callback checks before touching it.
            Button unpurchaseButton = null;
            if(Billing.BillingTasks.IsTestingMode) {
                unpurchaseButton = new Button(this);
                unpurchaseButton.Text = "Unpurchase";
                AppToolbar.AddView(unpurchaseButton);
                unpurchaseButton.Click += (s, args) => {
                    Billing.BillingTasks.ConsumeFullVersion(this);
                };
            }

            // On each change of the upgraded state, the buy item is hidden once upgraded, and the
            // test unpurchase button is shown only while upgraded.
            InAppPurchaseHelpers.OnIsUpgradedChanged(this, x => {
                UpgradeButton.SetVisible(!x);
                if(unpurchaseButton != null) {
                    unpurchaseButton.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                }
            });


            // Clip opening is driven from the view model; each emitted value is cast to ClipRef,
            // so any other type throws InvalidCastException.
            ViewModel.OpenClip.Subscribe(x => OpenClipImpl((ClipRef)x));

            // Vertical, non-reversed list; the adapter itself is attached in OnResume.
            ProjectsListView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));


            this.BindCommand(ViewModel, vm => vm.NewProject, v => v.NewProjectButton);
            // Edit mode hides the new-project button through NewProjectVisibility and shows the
            // toolbar delete item.
            this.OneWayBind(ViewModel, vm => vm.IsInEditMode, v => v.NewProjectButton.Visibility, NewProjectVisibility);
            ViewModel.WhenAnyValue(vm => vm.IsInEditMode).Subscribe(x => {
                DeleteButton.SetVisible(x);
            });
        }

        /// <summary>
        /// Runs logcat -d, which dumps the current log buffer and exits, and joins its lines with
        /// CRLF. Any IOException returns an empty string, discarding lines already read.
        /// </summary>
        private string ReadLog() {
            try {
                Java.Lang.Process process = Runtime.GetRuntime().Exec("logcat -d");
                var bufferedReader = new BufferedReader(new InputStreamReader(process.InputStream));

                var log = new Java.Lang.StringBuilder();
                string line = "";
                while((line = bufferedReader.ReadLine()) != null) {
                    log.Append(line + "\r\n");
                }
                bufferedReader.Close();
                process.Destroy();
                return log.ToString();
            } catch(Java.IO.IOException) {
                return "";
            }
        }

        /// <summary>
        /// Writes content to logs/logcat_&lt;package&gt;.txt under external storage, creating the
        /// folder when missing and overwriting any earlier file because append is false. It then
        /// returns a File for that same path.
        /// </summary>
        private Java.IO.File MakeTempFile(string content) {
            Java.IO.File folder = Android.OS.Environment.ExternalStorageDirectory;
            var logsPath = folder.AbsolutePath + "/logs";
            if(!System.IO.Directory.Exists(logsPath)) {
                System.IO.Directory.CreateDirectory(logsPath);
            }
            var logFileName = string.Format("/logs/logcat_{0}.txt", Application.ApplicationInfo.PackageName);
            using(var streamWriter = new StreamWriter(folder.AbsolutePath + logFileName, false)) {
                streamWriter.Write(content);
            }
            return new Java.IO.File(folder.AbsolutePath + logFileName);
        }

        /// <summary>
        /// The file URI goes in ExtraStream as an attachment, and the message/rfc822 type makes the
        /// chooser offer mail apps. When no app handles the intent, a short toast is shown instead.
        /// </summary>
        private void SendLog() {
            string log = this.ReadLog();
            Java.IO.File file = this.MakeTempFile(log);

            Intent sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("message/rfc822");
            sendIntent.PutExtra(Intent.ExtraSubject, "Log from Animate It");
            sendIntent.PutExtra(Intent.ExtraText, "Log file attached");
            sendIntent.PutExtra(Intent.ExtraStream, Android.Net.Uri.FromFile(file));
            try {
                this.StartActivity(Intent.CreateChooser(sendIntent, "Send mail..."));
            } catch(ActivityNotFoundException e) {
                Toast.MakeText(this, "There are no email clients installed.", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Writes the current log to the same file SendLog uses, then opens a mail chooser
        /// addressed to the support recipient with a fixed subject.
        /// </summary>
        private void ReportProblem() {
            var log = this.ReadLog();
            this.MakeTempFile(log);

            Intent sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("message/rfc822");
            sendIntent.PutExtra(Intent.ExtraEmail, new string[] {"support@vendor.example"});
            sendIntent.PutExtra(Intent.ExtraSubject, "Problem with Animate It");
            try {
                this.StartActivity(Intent.CreateChooser(sendIntent, "Send mail..."));
            } catch(ActivityNotFoundException e) {
                Toast.MakeText(this, "There are no email clients installed.", ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// The list is detached from the adapter before the adapter is destroyed and dropped;
        /// OnResume creates a new one, so each pause/resume pair destroys and builds one adapter.
        /// </summary>
        protected override void OnPause() {
            base.OnPause();
            this.ProjectsListView.SetAdapter(null);
            if(this._projectsAdapter != null) {
                this._projectsAdapter.Destroy();
                this._projectsAdapter = null;
            }
        }

        /// <summary>
        /// Rebuilds the adapter over the view model's Projects collection and the shared bitmap
        /// cache, then refreshes projects and syncs purchases, all before base.OnResume.
        /// </summary>
        protected override void OnResume() {
            this._projectsAdapter = new ProjectsViewAdapter(this.ViewModel.Projects, this._bitmapCache);
            this.ProjectsListView.SetAdapter(this._projectsAdapter);

            ViewModel.RefreshProjects();

            Billing.BillingTasks.SyncPurchases(this);
            base.OnResume();




        }

        /// <summary>
        /// The project Guid is passed as its 16-byte array because Intent extras have no Guid type,
        /// so the receiving activity must rebuild it from bytes.
        /// </summary>
        private void OpenClipImpl(ClipRef clipRef) {
            Intent editClip = new Intent(this, typeof(ClipEditorActivity));
            editClip.PutExtra("projectId", clipRef.ProjectId.ToByteArray());
            editClip.PutExtra("clipId", clipRef.ClipId);
            StartActivity(editClip);
        }

        private static ViewStates NewProjectVisibility(bool isInEditMode) {
            return isInEditMode ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Disposed here, after OnPause has already destroyed the adapter that used the cache.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            this._bitmapCache.Dispose();
            this._bitmapCache = null;
        }

        /// <summary>
        /// Back leaves edit mode first; only a back press outside edit mode leaves the activity.
        /// </summary>
        public override void OnBackPressed() {
            if(this.ViewModel.IsInEditMode) {
                this.ViewModel.IsInEditMode = false;
            } else {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// With one project selected the message reads "the 1 selected project", and with 3 it
        /// reads "the 3 selected projects". Delete runs DeleteSelected with a null parameter, and
        /// Cancel only closes the dialog.
        /// </summary>
        private void ShowDeletePrompt() {
            var selectedProjectCount = this.ViewModel.GetSelectedProjectCount();
            // With nothing selected, edit mode is turned off and there is nothing to ask about.
            if(selectedProjectCount == 0) {
                this.ViewModel.IsInEditMode = false;
                return;
            }
            new Android.App.AlertDialog.Builder(this)
                .SetMessage(string.Format("Are you sure you want to delete the {0} selected {1}?", selectedProjectCount, (selectedProjectCount == 1 ? "project" : "projects")))
                .SetPositiveButton("Delete", (s, args) => this.ViewModel.DeleteSelected.Execute(null))
                .SetNegativeButton("Cancel", (s, args) => { })
                .Show();
        }

        #region IViewFor impl

        /// <summary>
        /// NewProjectButton, ProjectsListView and AppToolbar are filled by WireUpControls from the
        /// inflated layout.
        /// </summary>
        public Android.Support.Design.Widget.FloatingActionButton NewProjectButton {
            get; set;
        }

        public Android.Support.V7.Widget.RecyclerView ProjectsListView {
            get; set;
        }

        public Android.Support.V7.Widget.Toolbar AppToolbar {
            get; set;
        }

        /// <summary>
        /// Set in OnCreate from the inflated toolbar menu rather than from the layout, and shown
        /// only in edit mode.
        /// </summary>
        public Android.Views.IMenuItem DeleteButton {
            get;

            set;
        }

        /// <summary>
        /// Set in OnCreate from the toolbar menu and hidden once the app is upgraded.
        /// </summary>
        public Android.Views.IMenuItem UpgradeButton {
            get; set;
        }
        #endregion

        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy, so it outlives each adapter.
        /// </summary>
        private BitmapCache _bitmapCache;
        /// <summary>
        /// Non-null only between OnResume and OnPause.
        /// </summary>
        private ProjectsViewAdapter _projectsAdapter;
    }
}
