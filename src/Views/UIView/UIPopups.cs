/*
 * Unity views for modal popups: serialized Text fields take a title, description or price, and
 * UISimpleButton fields are wired to callbacks through Listen and cleared through Unlisten.
 * UIPopup is the shared base with a Yes button and an optional No button. The empty subclasses add
 * only a distinct type, which the managers in Popups.cs use as their view parameter. UIYesNoPopup
 * adds an icon tint. UINotEnoughSpacePopup stands apart with six buttons, and which of them show
 * depends on whether the inventory is full and on the sign of a cost.
 */
using System;
using Acme.Gui.Abstractions;
using Acme.Gui.Interfaces;
using Survival.Widgets.UI.Button;
using UnityEngine;
using UnityEngine.UI;

namespace Survival.Views.UIView
{
    public class UIPopup : AbstractWindowPrefab, IPopUp
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _description;
        [SerializeField] private UISimpleButton _yes;
        [SerializeField] private UISimpleButton _no;

        public void Show(string title, string description)
        {
            _title.text = title;
            _description.text = description;
        }

        public void Listen(Action onYes, Action onNo = null)
        {
            _yes.Listen(onYes);
            // The No button is hidden when onNo is null, so a caller that passes only onYes gets a
            // one-button popup.
            _no.gameObject.SetActive(onNo != null);
            if (onNo != null) _no.Listen(onNo);
        }

        public override void Unlisten()
        {
            _yes.Unlisten();
            _no.Unlisten();
        }
    }

    public class UIYesNoPopup : UIPopup
    {
        /// <summary>
        /// Mid gray with 0.5 on each channel and full alpha, used in place of white to dim the
        /// icon.
        /// </summary>
        private static readonly Color Gray = new Color(0.5f, 0.5f, 0.5f);

        [SerializeField] private Image _icon;

        public void SetGray(bool gray)
        {
            _icon.color = gray ? Gray : Color.white;
        }
    }

    public class UIVideoOrDublonsPopup : UIPopup
    {
    }

    public class UIExtendStoragePopup : UIPopup
    {
    }

    public class UIAlertPopup : UIPopup
    {
    }

    public class UIPurchaseDonePopup : UIPopup
    {
    }

    public class UISandboxWindow : UIPopup
    {
    }

    public class UICraftingStudied : UIPopup
    {
    }

    public class UINotEnoughSpacePopup : AbstractWindowPrefab, IPopUp
    {
        [SerializeField] private Text _description;
        [SerializeField] private Text _price;
        [SerializeField] private UISimpleButton _close;
        [SerializeField] private UISimpleButton _background;
        [SerializeField] private UISimpleButton _extend;
        [SerializeField] private UISimpleButton _ok;
        [SerializeField] private UISimpleButton _video;
        [SerializeField] private UISimpleButton _videoOrDublons;

        /// <summary>
        /// A new array on each access, in the same order as the actions array in Listen, because
        /// the two are paired by index.
        /// </summary>
        private UISimpleButton[] Buttons => new[] { _close, _background, _extend, _ok, _video, _videoOrDublons };

        public void Listen(Action onClose, Action onBackground, Action onExtend, Action onOk, Action onVideo, Action onVideoOrDublons)
        {
            var actions = new[] { onClose, onBackground, onExtend, onOk, onVideo, onVideoOrDublons };
            for (int i = 0; i < actions.Length; i++)
            {
                // Pairing by index means i = 2 links onExtend to _extend and i = 5 links
                // onVideoOrDublons to _videoOrDublons.
                Buttons[i].Listen(actions[i]);
            }
        }

        public override void Unlisten()
        {
            foreach (var button in Buttons)
            {
                button.Unlisten();
            }
        }

        public void InventoryFull(bool full)
        {
            // When the inventory is full the OK button replaces the video button, and Refresh
            // later reads _video's state, so call this method before Refresh.
            _ok.gameObject.SetActive(full);
            _video.gameObject.SetActive(!full);
        }

        public void Refresh(string description, int cost)
        {
            _description.text = description;
            // The price is shown without its sign, so cost -30 and cost 30 both display 30. The
            // sign only picks which button appears.
            _price.text = Mathf.Abs(cost).ToString();
            // Extend and video-or-dublons appear only while the video button is active. Cost 0
            // counts as non-negative and picks Extend, so the two buttons are never shown
            // together.
            _extend.gameObject.SetActive(_video.gameObject.activeSelf && cost >= 0);
            _videoOrDublons.gameObject.SetActive(_video.gameObject.activeSelf && cost < 0);
        }
    }
}
