/*
 * Drives the app through an AppDevice to check the upgrade page. It covers the paged feature tour
 * with its dots and price, confirms that buying leaves the app unpaid, and checks that a recorded
 * purchase hides the Upgrade menu item.
 */
using System.Text.RegularExpressions;
using AnimateItMobile.Droid.Billing;
using Xamarin.InAppBilling;
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class BuyPageTests
{
    /// <summary>
    /// Reads the page indicator as one character per oval in screen order: o for an oval in the
    /// FFA8A8A8 colour, a dot for any other. Page 3 of 5 reads ...o.
    /// </summary>
    static string Dots(string screen) =>
        string.Concat(Regex.Matches(screen, @"image=oval #(\w+)").Select(m => m.Groups[1].Value == "FFA8A8A8" ? "o" : "."));

    [Fact]
    public void UpgradeShowsFeaturePagesWithDotsAndPriceAndBuyingLeavesItUnpaid()
    {
        using var device = new AppDevice();
        var screen = device.Do("menu ToolbarMenuItemBuy", "screen");
        Assert.Contains("activity BuyUpgradeActivity", screen);
        Assert.Contains("page=0/5", screen);
        Assert.Equal("o....", Dots(screen));
        Assert.Contains("BuyButton Button \"$1.99\"", screen);

        // Swiping the pager to page 3 moves the marked dot to the fourth place.
        screen = device.Do("swipe BuyScreenViewPager 3", "screen");
        Assert.Contains("page=3/5", screen);
        Assert.Equal("...o.", Dots(screen));

        // The store takes no payment: the page stays, and the app stays not upgraded.
        Assert.Contains("activity BuyUpgradeActivity", device.Do("tap BuyButton", "screen"));
        // Back from the buy page lands on the projects screen, where Upgrade is still offered.
        screen = device.Do("tap BackButton", "screen");
        Assert.Contains("activity ProjectsActivity", screen);
        Assert.Contains("ToolbarMenuItemBuy \"Upgrade\"", screen);
    }

    [Fact]
    public void OwnedUpgradeHidesTheUpgradeItem()
    {
        // The purchase is recorded before the AppDevice is created, so the app starts already
        // upgraded.
        InAppBillingTestHooks.RecordPurchase(BillingTasks.FullVersionProductID);
        using var device = new AppDevice();
        var screen = device.Do("screen");
        Assert.Contains("ToolbarMenuSendLog", screen);
        Assert.DoesNotContain("ToolbarMenuItemBuy", screen);
    }
}
