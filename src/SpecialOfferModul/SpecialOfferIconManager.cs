/*
 * Shows the special offer icon's button with a click handler, or hides it. The manager passes the
 * offer handler to the view, and the view calls Unlisten before adding the new handler. A null
 * handler leaves the button hidden.
 */
using System;
using Survival.Widgets.UI.Button;
using UnityEngine;

namespace Survival.SpecialOfferModul
{
    public class UISpecialOfferIcon : MonoBehaviour
    {
        [SerializeField] private UISimpleButton _button;

        public void Show(Action onClick)
        {
            _button.Unlisten();
            _button.gameObject.SetActive(onClick != null);
            if (onClick != null) _button.Listen(onClick);
        }
    }

    public class SpecialOfferIconManager
    {
        private readonly UISpecialOfferIcon _view;

        public SpecialOfferIconManager(UISpecialOfferIcon view)
        {
            _view = view;
        }

        public void ListenButton(Action onSpecialOffer, Action onNewYear)
        {
            _view.Show(onSpecialOffer);
        }
    }
}
