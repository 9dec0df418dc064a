/*
 * Unity view components for the HUD, a Christmas tree, the craft-studied info panel, the Christmas
 * panel and the extendable chest panel. Each holds serialized references to its Text, Image,
 * button and GameObject children and offers setters that controllers call. Listeners are attached
 * through Listen methods and removed through Unlisten overrides. Buttons tied to an index capture
 * a copy of the loop index, so each callback reports its own cell. Storage cells are shown as text
 * built by UIChristmasPanel.CellText.
 */
using System;
using System.Linq;
using Acme.Gui.Abstractions;
using Acme.Utils;
using Containers.Controllers;
using Containers.Models;
using DG.Tweening;
using Survival.Widgets;
using Survival.Widgets.UI.Button;
using Things.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Survival.Views.Panels
{
    public class UIHudStatusBar : MonoBehaviour
    {
        [SerializeField] private Text _level;
        [SerializeField] private Text _expirience;
        [SerializeField] private Image _progress;

        public void SetLevel(int level)
        {
            _level.text = level.ToString();
        }

        public void SetProgress(float progress)
        {
            // Program prints this value as a percentage, so 0.5 shows as 50 %.
            _progress.fillAmount = progress;
        }

        public void ShowExpirience(string text)
        {
            _expirience.text = text;
        }
    }

    public class ChristmasTreeView : MonoBehaviour
    {
        [SerializeField] private GameObject[] _toys;

        /// <summary>
        /// index must lie within _toys.
        /// </summary>
        public void Show(int index)
        {
            _toys[index].SetActive(true);
        }

        public void Hide(int index)
        {
            _toys[index].SetActive(false);
        }
    }

    public class UICraftStudiedInfoPanel : AbstractPanel
    {
        /// <summary>
        /// Seconds the video speed-up button stays hidden after StartDisableTimer.
        /// </summary>
        private const float VIDEO_COOLDOWN = 30f;

        [SerializeField] private Text _name;
        [SerializeField] private Text _description;
        [SerializeField] private Text _state;
        [SerializeField] private Text _price;
        [SerializeField] private Text _speedUp;
        [SerializeField] private Text _hint;
        [SerializeField] private Image _hintIcon;
        [SerializeField] private GameObject _shop;
        [SerializeField] private UISimpleButton _craft;
        [SerializeField] private UISimpleButton _unlock;
        [SerializeField] private UISimpleButton _study;
        [SerializeField] private UISimpleButton _speedUpGold;
        [SerializeField] private UISimpleButton _speedUpVideo;

        private Recipe _recipe;
        private Action _refresh;
        private bool _isVideoDisabled;

        /// <summary>
        /// Always hides the shop object; returns it only when tutorialDone is true, and null
        /// otherwise.
        /// </summary>
        public GameObject GetShopInCraft(bool tutorialDone)
        {
            _shop.SetActive(false);
            return tutorialDone ? _shop : null;
        }

        public void Listen(Action onCraft, Action onNotEnoughLevel, Action onStudy, Action onSpeedUpForGold,
            Action onSpeedUpForVideo, Action onStudyComplete, Action refresh)
        {
            _craft.Listen(onCraft);
            _unlock.Listen(onNotEnoughLevel);
            _study.Listen(onStudy);
            _speedUpGold.Listen(onSpeedUpForGold);
            _speedUpVideo.Listen(onSpeedUpForVideo);
            // Stored so that the end of the video cooldown can redraw the panel.
            _refresh = refresh;
        }

        public override void Unlisten()
        {
            foreach (var button in Buttons)
            {
                button.Unlisten();
            }
        }

        /// <summary>
        /// Builds a new array on each access.
        /// </summary>
        private UISimpleButton[] Buttons => new[] { _craft, _unlock, _study, _speedUpGold, _speedUpVideo };

        /// <summary>
        /// Clears the texts and hides all five buttons; each Set method after it turns on only the
        /// buttons its state needs.
        /// </summary>
        public void ResetRecipe()
        {
            _recipe = null;
            _name.text = _description.text = _state.text = _price.text = _speedUp.text = string.Empty;
            foreach (var button in Buttons)
            {
                button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets first so nothing from the previous recipe remains; SetCraft reads _recipe, so
        /// this must run before it.
        /// </summary>
        public void SetRecipe(string name, string description, Recipe recipe)
        {
            ResetRecipe();
            _recipe = recipe;
            _name.text = name;
            _description.text = description;
        }

        /// <summary>
        /// Ingredients with a null Item are skipped. &amp;&amp; binds tighter than ||, so the craft
        /// button shows when isFree is true, or when isOnlyOne is false and every count reaches its
        /// amount; with counts 5/5 and 2/3 it stays hidden.
        /// </summary>
        public void SetCraft(StackContainer container, bool isOnlyOne, bool isFree = false)
        {
            var ingredients = _recipe.Ingredients.Where(i => i.Item != null).ToArray();
            _state.text = string.Join(", ", ingredients.Select(i => $"{i.Thing.Uid} {container.Count(i.Thing)}/{i.Amount}"));
            _craft.gameObject.SetActive(isFree || !isOnlyOne && ingredients.All(i => container.Count(i.Thing) >= i.Amount));
        }

        public void SetRequiredBuilding(string text)
        {
            _state.text = text;
            _craft.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reuses SetRequiredBuilding to hide the craft button, then shows the unlock button with
        /// its cost.
        /// </summary>
        public void SetNotEnoughLevel(string text, int cost)
        {
            SetRequiredBuilding(text);
            _price.text = cost.ToString();
            _unlock.gameObject.SetActive(true);
        }

        public void SetStudy(int time)
        {
            _state.text = TimeUtil.GetHMSFromSecons(time);
            _study.gameObject.SetActive(true);
        }

        public void SetStudyInProgress(int seconds, int cost, string speedUp)
        {
            _state.text = TimeUtil.GetHMSFromSecons(seconds);
            _price.text = cost.ToString();
            _speedUp.text = speedUp;
            _speedUpGold.gameObject.SetActive(true);
            // The video button shows only when no cooldown is running.
            _speedUpVideo.gameObject.SetActive(!_isVideoDisabled);
        }

        /// <summary>
        /// After VIDEO_COOLDOWN seconds, a DOTween delayed call clears the flag and calls _refresh,
        /// so Listen must have stored a refresh action first. Calling this again during a cooldown
        /// starts a second delayed call, and the first one to finish re-enables the button.
        /// </summary>
        public void StartDisableTimer()
        {
            _isVideoDisabled = true;
            _speedUpVideo.gameObject.SetActive(false);
            DOVirtual.DelayedCall(VIDEO_COOLDOWN, () =>
            {
                _isVideoDisabled = false;
                _refresh();
            });
        }

        public void ShowHint(int amount, Sprite icon)
        {
            _hint.text = $"+{amount}";
            _hintIcon.sprite = icon;
            _hint.gameObject.SetActive(true);
        }

        public void FocusOnButton(bool focus)
        {
            // Focus scales the craft button to 1.2 times its size; otherwise it returns to normal
            // size.
            _craft.transform.localScale = focus ? Vector3.one * 1.2f : Vector3.one;
        }
    }

    public class UIChristmasPanel : AbstractPanel
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _dublons;
        [SerializeField] private Text[] _inputTexts;
        [SerializeField] private Text[] _giftTexts;
        [SerializeField] private Text[] _needTexts;
        [SerializeField] private UISimpleButton[] _inputCells;
        [SerializeField] private UISimpleButton[] _videoButtons;
        [SerializeField] private UISimpleButton _collect;
        [SerializeField] private UISimpleButton _take;
        [SerializeField] private GameObject _craftWindow;
        [SerializeField] private GameObject _giftsWindow;

        private IStorage _output;

        /// <summary>
        /// The output storage is stored so Refresh can tell gift cells from input cells.
        /// </summary>
        public void Listen(string title, Action onCollect, Action onTake, Action<int> onOpenCell, UIDragItem dragItem, IStorage output)
        {
            _title.text = title;
            _output = output;
            _collect.Listen(onCollect);
            _take.Listen(onTake);
            for (int i = 0; i < _videoButtons.Length; i++)
            {
                // The loop variable is copied because a lambda that captured i would see its final
                // value after the loop.
                var index = i;
                _videoButtons[i].Listen(() => onOpenCell(index));
            }
        }

        /// <summary>
        /// Each input cell must carry a UIDragCell; GameScene adds one to every "_inputCells"
        /// element.
        /// </summary>
        public void ContainerListen(Action<int, IStorage> onClick, Action<int, IStorage> onDrag, IStorage input)
        {
            for (int i = 0; i < _inputCells.Length; i++)
            {
                var index = i;
                _inputCells[i].Listen(() => onClick(index, input));
                _inputCells[i].GetComponent<UIDragCell>().Listen(() => onDrag(index, input));
            }
        }

        public void ContainerUnlisten(IStorage input)
        {
            foreach (var cell in _inputCells)
            {
                cell.Unlisten();
            }
        }

        /// <summary>
        /// Input cells are not touched here; ContainerUnlisten removes their listeners.
        /// </summary>
        public override void Unlisten()
        {
            _collect.Unlisten();
            _take.Unlisten();
            foreach (var button in _videoButtons)
            {
                button.Unlisten();
            }
        }

        public void OpenCraftWindow(Recipe recipe)
        {
            _craftWindow.SetActive(true);
            _giftsWindow.SetActive(false);
            // Stops at the shorter of the two arrays; with 3 texts and 2 consumed things, only the
            // first two texts are set and the third keeps its old text.
            for (int i = 0; i < _needTexts.Length && i < recipe.Consume.Length; i++)
            {
                _needTexts[i].text = $"{recipe.Consume[i].Thing.Uid} x{recipe.Consume[i].Amount}";
            }
        }

        public void OpenTakeGiftsWindow(Cell[] gifts, int dublons)
        {
            _craftWindow.SetActive(false);
            _giftsWindow.SetActive(true);
            _dublons.text = dublons.ToString();
            // Every video button is shown again each time this window opens.
            foreach (var button in _videoButtons)
            {
                button.gameObject.SetActive(true);
            }
        }

        public void Deactivate(int index, bool instantly)
        {
            _videoButtons[index].gameObject.SetActive(false);
        }

        /// <summary>
        /// Stays true until Deactivate hides that button.
        /// </summary>
        public bool IsVideoButtonEnable(int index)
        {
            return _videoButtons[index].gameObject.activeSelf;
        }

        public void SetActiveCollect(bool active)
        {
            _collect.gameObject.SetActive(active);
        }

        public void Refresh(IStorage storage)
        {
            // A storage that is the stored output writes the gift texts; any other storage writes
            // the input texts.
            var texts = storage == _output ? _giftTexts : _inputTexts;
            for (int i = 0; i < texts.Length && i < storage.Cells.Length; i++)
            {
                texts[i].text = CellText(storage.Cells[i]);
            }
        }

        public static string CellText(Cell cell)
        {
            // An empty cell gives an empty string; otherwise the thing's uid followed by "x" and
            // the quantity.
            return cell.Thing == null ? string.Empty : $"{cell.Thing.Uid.Uid} x{cell.Quantity}";
        }
    }
}

namespace Survival.Views.UIPanels
{
    public class UIChestPanelExtendable : AbstractPanel
    {
        [SerializeField] private UISimpleButton[] _cells;
        [SerializeField] private Text[] _cellTexts;
        [SerializeField] private Text _price;
        [SerializeField] private UISimpleButton _buy;
        [SerializeField] private UISimpleButton _buyVideo;
        [SerializeField] private UISimpleButton _put;
        [SerializeField] private UISimpleButton _get;

        private IStorage _storage;

        /// <summary>
        /// Cells beyond the storage's length are hidden: with 12 cells and a storage of 8, cells 0
        /// to 7 show.
        /// </summary>
        public void SetInventory(IStorage storage)
        {
            _storage = storage;
            for (int i = 0; i < _cells.Length; i++)
            {
                _cells[i].gameObject.SetActive(i < storage.Cells.Length);
            }
        }

        public void Listen(Action<int, IStorage> onClick, Action<int, IStorage> onDrag, Action onBuy, Action onBuyVideo,
            UIDragItem dragItem, Action onPut, Action onGet)
        {
            for (int i = 0; i < _cells.Length; i++)
            {
                var index = i;
                // _storage is read when the cell is clicked, not when Listen runs, so a later
                // SetInventory changes which storage the callbacks receive.
                _cells[i].Listen(() => onClick(index, _storage));
                _cells[i].GetComponent<UIDragCell>().Listen(() => onDrag(index, _storage));
            }
            _buy.Listen(onBuy);
            _buyVideo.Listen(onBuyVideo);
            _put.Listen(onPut);
            _get.Listen(onGet);
        }

        public override void Unlisten()
        {
            foreach (var button in _cells.Concat(new[] { _buy, _buyVideo, _put, _get }))
            {
                button.Unlisten();
            }
        }

        /// <summary>
        /// Loops over the storage's cells, so SetInventory must run first and _cellTexts must be at
        /// least that long.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < _storage.Cells.Length; i++)
            {
                _cellTexts[i].text = Panels.UIChristmasPanel.CellText(_storage.Cells[i]);
            }
        }

        public void Refresh(int cost, IStorage storage)
        {
            // The absolute value is shown, so a cost of -50 displays as 50.
            _price.text = Mathf.Abs(cost).ToString();
        }

        public void RefreshButtons(bool canGet, bool canPut)
        {
            _get.gameObject.SetActive(canGet);
            _put.gameObject.SetActive(canPut);
        }

        public void SetButtonVisible(bool buy, bool video = false, int height = 0)
        {
            _buy.gameObject.SetActive(buy);
            _buyVideo.gameObject.SetActive(video);
        }
    }
}
