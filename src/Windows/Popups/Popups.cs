/*
 * Window managers that drive the popup views. Each PopupManager gets its data through Open, which
 * only stores it in Opened. Show and the button lambdas read Opened later, so Open must come
 * before Show. Show builds the title from the localization key "Popups.<uid>.Title" and a
 * description that each subclass makes, then hands off to the base window manager. Most button
 * callbacks go through Back, which fires the OnBack signal before running the caller's action.
 * CraftingStudiedManager also attaches a crafting panel to the popup while it is listened, and
 * steps it each tick through Zenject's ITickable.
 */
using System;
using System.Linq;
using Acme.Gui.Abstractions;
using Acme.Gui.Interfaces;
using Acme.Gui.Signals;
using Acme.Localization.Controllers;
using Acme.Market;
using Containers.Models;
using Survival.Interfaces;
using Survival.Signals;
using Survival.Views.UIView;
using Things.Models;
using Zenject;

namespace Survival.Windows
{
    public interface IBackpack : IPanel
    {
    }

    public abstract class PopupManager<TView, TData> : AbstractWindowManager, IOpen<TData> where TView : UIPopup
    {
        protected readonly TView View;
        protected readonly LocalizationManager Localization;
        private readonly OnBack _onBack;
        /// <summary>
        /// This holds the last value given to Open. The button lambdas read it when clicked, not
        /// when Listen runs, so a later Open changes what an already listened popup does.
        /// </summary>
        protected TData Opened;

        protected PopupManager(TView view, LocalizationManager localization, OnBack onBack) : base(view)
        {
            View = view;
            Localization = localization;
            _onBack = onBack;
        }

        public void Open(TData data)
        {
            Opened = data;
        }

        public override void Listen()
        {
            // By default there is one button that only goes back. The No button stays hidden
            // because no second callback is passed.
            View.Listen(() => Back());
        }

        public override void Unlisten()
        {
            View.Unlisten();
        }

        /// <summary>
        /// The back signal fires first and the optional action runs after it. A null action just
        /// goes back.
        /// </summary>
        protected void Back(Action then = null)
        {
            _onBack.Fire();
            then?.Invoke();
        }

        protected void Show(string uid, string description)
        {
            // For uid "Sandbox" the title key is "Popups.Sandbox.Title". The description arrives
            // already built.
            View.Show(Localization.Get("Popups." + uid + ".Title"), description);
        }
    }

    public class YesNoPopupManager : PopupManager<UIYesNoPopup, YesNoPopupManager.Data>
    {
        public class Data
        {
            public string Uid;
            public Action OnYes;
            public Action OnNo;
            public bool GrayIcons;
        }

        public YesNoPopupManager(UIYesNoPopup view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Listen()
        {
            // Both answers go back before running the caller's action. A null OnNo still shows the
            // No button, because the lambda passed here is never null.
            View.Listen(() => Back(Opened.OnYes), () => Back(Opened.OnNo));
        }

        public override void Show()
        {
            Show(Opened.Uid, Localization.Get("Popups." + Opened.Uid + ".Description"));
            View.SetGray(Opened.GrayIcons);
            base.Show();
        }
    }

    public class VideoOrDublonsPopupManager : PopupManager<UIVideoOrDublonsPopup, VideoOrDublonsPopupManager.Data>
    {
        public class Data
        {
            public string Uid;
            public Action OnVideo;
            public Action OnDublons;
            public int DublonsCost;
        }

        public VideoOrDublonsPopupManager(UIVideoOrDublonsPopup view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Listen()
        {
            // Neither button goes back, so the popup stays open and the callbacks run directly.
            // Both OnVideo and OnDublons must be set, since invoking a null delegate throws.
            View.Listen(() => Opened.OnVideo(), () => Opened.OnDublons());
        }

        public override void Show()
        {
            // The description is only the cost as text, so 25 gives "25". No localized description
            // is looked up.
            Show(Opened.Uid, Opened.DublonsCost.ToString());
            base.Show();
        }
    }

    public class ExtendStoragePopupManager : PopupManager<UIExtendStoragePopup, ExtendStoragePopupManager.Data>
    {
        public class Data
        {
            public Action[] Actions;
            public IStorage Storage;
            public string Type;
        }

        public ExtendStoragePopupManager(UIExtendStoragePopup view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Listen()
        {
            // Only Actions[0] is used, on Yes, so Actions needs at least one entry. The No button
            // just goes back.
            View.Listen(() => Back(Opened.Actions[0]), () => Back());
        }

        public override void Show()
        {
            // The description is the localized text for the storage Type, a space and the current
            // cell count, so twelve cells append " 12".
            Show("ExtendStorage", Localization.Get("Popups.ExtendStorage." + Opened.Type) + " " + Opened.Storage.Cells.Length);
            base.Show();
        }
    }

    /// <summary>
    /// Opened is the uid itself. With the inherited Listen, this popup has a single button that
    /// goes back.
    /// </summary>
    public class AlertPopupManager : PopupManager<UIAlertPopup, string>
    {
        public AlertPopupManager(UIAlertPopup view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Show()
        {
            Show(Opened, Localization.Get("Popups." + Opened + ".Description"));
            base.Show();
        }
    }

    public class PurchaseDonePopupManager : PopupManager<UIPurchaseDonePopup, Goods>
    {
        public PurchaseDonePopupManager(UIPurchaseDonePopup view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Show()
        {
            // Each reward becomes its localized name, " x" and its amount, joined by ", ", so two
            // rewards give "<name> x5, <name> x2".
            Show("PurchaseDone", string.Join(", ", Opened.Reward.Select(r => $"{Localization.Get(r.Product.Uid, "Name")} x{r.Amount}")));
            base.Show();
        }
    }

    /// <summary>
    /// Show never reads Opened, so the object passed to Open makes no difference.
    /// </summary>
    public class SandboxWindowManager : PopupManager<UISandboxWindow, object>
    {
        public SandboxWindowManager(UISandboxWindow view, LocalizationManager localization, OnBack onBack) : base(view, localization, onBack)
        {
        }

        public override void Show()
        {
            Show("Sandbox", Localization.Get("Popups.Sandbox.Description"));
            base.Show();
        }
    }

    public class CraftingStudiedManager : PopupManager<UICraftingStudied, CraftingStudiedManager.CraftOpenValue>, ITickable
    {
        public class CraftOpenValue
        {
            public readonly string Uid;

            public CraftOpenValue(string uid)
            {
                Uid = uid;
            }
        }

        private readonly ICrafting _crafting;
        private readonly RecipeSelect _select;
        private readonly Items _items;

        public CraftingStudiedManager(UICraftingStudied view, LocalizationManager localization, OnBack onBack,
            ICrafting crafting, RecipeSelect select, Items items) : base(view, localization, onBack)
        {
            _crafting = crafting;
            _select = select;
            _items = items;
        }

        public override void Listen()
        {
            base.Listen();
            // The crafting panel is attached under the popup's transform and then listened.
            // Unlisten undoes these steps in reverse order.
            _crafting.Attach(View.transform);
            _crafting.Listen();
            // This preselects the recipe whose Uid matches the opened value. First throws when no
            // recipe matches, so Opened.Uid must name an existing recipe.
            _select.Fire(_items.Recipes.First(r => r.Uid == Opened.Uid));
        }

        public override void Unlisten()
        {
            base.Unlisten();
            _crafting.Unlisten();
            _crafting.Detach();
        }

        public override void Show()
        {
            // The description is empty and the title key is "Popups.Crafting.Title".
            Show("Crafting", string.Empty);
            base.Show();
        }

        public void Tick()
        {
            // Tick does not check whether the popup is open. Only IsPaused skips the step.
            if (!_crafting.IsPaused) _crafting.Step();
        }
    }
}
