// Stand-in for the Android platform of Xamarin.Forms: what its activity does for the app on the
// phone's screen. It enables and lays out the pages shown, sends Appearing and Disappearing as
// pages come and go, runs the application's start, sleep and resume, and hands alerts and action
// sheets to whoever answers them (the host program or a test).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class HeadlessHost
    {
        readonly HashSet<Element> hooked = new HashSet<Element>();
        List<Page> visible = new List<Page>();

        public HeadlessHost()
        {
            Forms.Init();
            if (Current != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(Current, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Current, Page.ActionSheetSignalName);
            }
            Current = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                lock (Alerts)
                    Alerts.Add(alert);
                Changed?.Invoke();
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) =>
            {
                lock (ActionSheets)
                    ActionSheets.Add(sheet);
                Changed?.Invoke();
            });
        }

        /// <summary>
        /// The host of the application loaded last.
        /// </summary>
        public static HeadlessHost Current { get; private set; }

        public Rectangle Screen { get; set; } = new Rectangle(0, 0, 360, 640);
        public Application App { get; private set; }

        /// <summary>
        /// Alerts and action sheets shown and not yet answered, oldest first.
        /// </summary>
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();

        /// <summary>
        /// Raised when what is shown may have changed.
        /// </summary>
        public event Action Changed;

        public void Load(Application app)
        {
            App = app;
            Application.Current = app;
            app.DescendantAdded += (sender, e) => { Enable(e.Element); Hook(e.Element); Changed?.Invoke(); };
            app.ModalPushed += (sender, e) => Sync();
            app.ModalPopped += (sender, e) => Sync();
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Sync();
            };
            Sync();
            app.SendStart();
        }

        public void Answer(AlertArguments alert, bool accept)
        {
            lock (Alerts)
                Alerts.Remove(alert);
            alert.SetResult(accept);
        }

        public void Answer(ActionSheetArguments sheet, string button)
        {
            lock (ActionSheets)
                ActionSheets.Remove(sheet);
            sheet.SetResult(button);
        }

        public void Sleep()
        {
            App.SendSleep();
        }

        public void Resume()
        {
            App.SendResume();
        }

        /// <summary>
        /// The back button: the page may keep it; otherwise the top modal page or the top page of
        /// a navigation stack is closed.
        /// </summary>
        public async void Back()
        {
            var page = CurrentPage;
            if (page == null || page.SendBackButtonPressed())
                return;
            if (App.MainPage.Navigation.ModalStack.Count > 0)
                await App.MainPage.Navigation.PopModalAsync();
            else
            {
                var stack = VisibleChain().OfType<NavigationPage>().LastOrDefault();
                if (stack != null && stack.Navigation.NavigationStack.Count > 1)
                    await stack.PopAsync();
            }
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var descendant in element.Descendants())
            {
                if (descendant is VisualElement view)
                    view.IsPlatformEnabled = true;
            }
        }

        void Hook(Element element)
        {
            foreach (var item in new[] { element }.Concat(element.Descendants()))
            {
                if (!hooked.Add(item))
                    continue;
                if (item is NavigationPage navigation)
                {
                    navigation.Pushed += (sender, e) => Sync();
                    navigation.Popped += (sender, e) => Sync();
                    navigation.PoppedToRoot += (sender, e) => Sync();
                }
                else if (item is FlyoutPage flyout)
                {
                    flyout.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == "Detail" || e.PropertyName == "Flyout" || e.PropertyName == "IsPresented")
                            Sync();
                    };
                }
                else if (item is TabbedPage tabs)
                {
                    tabs.CurrentPageChanged += (sender, e) => Sync();
                }
            }
        }

        /// <summary>
        /// The pages on the screen, outermost first: the top modal page or the main page, down to
        /// the page the user sees.
        /// </summary>
        public List<Page> VisibleChain()
        {
            var chain = new List<Page>();
            if (App?.MainPage == null)
                return chain;
            Page page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
            while (page != null)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    page = null;
            }
            return chain;
        }

        public Page CurrentPage
        {
            get { return VisibleChain().LastOrDefault(); }
        }

        /// <summary>
        /// Lays out what is shown and sends Appearing and Disappearing, as the renderers do.
        /// </summary>
        public void Sync()
        {
            var now = VisibleChain();
            foreach (var page in now)
            {
                Enable(page);
                Hook(page);
            }
            if (now.Count > 0)
            {
                var root = now[0];
                if (root.Bounds != Screen)
                    root.Layout(Screen);
                else
                    root.ForceLayout();
                foreach (var flyout in now.OfType<FlyoutPage>())
                {
                    var controller = (IFlyoutPageController)flyout;
                    controller.FlyoutBounds = new Rectangle(0, 0, Math.Max(0, flyout.Width - 56), flyout.Height);
                    controller.DetailBounds = new Rectangle(0, 0, flyout.Width, flyout.Height);
                }
            }
            foreach (var page in Enumerable.Reverse(visible))
            {
                if (!now.Contains(page))
                    page.SendDisappearing();
            }
            foreach (var page in now)
                page.SendAppearing();
            visible = now;
            Changed?.Invoke();
        }
    }
}
