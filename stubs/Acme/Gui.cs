// Stand-in for the maker's GUI library (Acme.Gui): windows, panels and the controller that opens them.
using System;
using System.Collections.Generic;
using Acme.Gui.Abstractions;
using Acme.Gui.Interfaces;
using UnityEngine;
using Zenject;

namespace Acme.Gui.Interfaces
{
    public interface IPanel
    {
        string Uid { get; }
        void Attach(Transform parent);
        void Detach();
        void Listen();
        void Unlisten();
    }

    public interface IHud : IPanel
    {
    }

    public interface IPopUp
    {
    }

    public interface IOpen<in TData>
    {
        void Open(TData data);
    }
}

namespace Acme.Gui.Abstractions
{
    public abstract class AbstractPanel : MonoBehaviour
    {
        public void Attach(Transform parent)
        {
            transform.SetParent(parent);
            gameObject.SetActive(true);
        }

        public void Detach()
        {
            gameObject.SetActive(false);
            transform.SetParent(null);
        }

        public abstract void Unlisten();
    }

    public abstract class AbstractWindowPrefab : MonoBehaviour
    {
        public abstract void Unlisten();
    }

    public abstract class AbstractWindowManager
    {
        private readonly AbstractWindowPrefab _view;

        protected AbstractWindowManager(AbstractWindowPrefab view)
        {
            _view = view;
        }

        public virtual void Show() => _view.gameObject.SetActive(true);
        public virtual void Hide() => _view.gameObject.SetActive(false);
        public abstract void Listen();

        public virtual void Unlisten()
        {
        }
    }
}

namespace Acme.Gui.Controllers
{
    public class WindowsController
    {
        private readonly DiContainer _container;
        private readonly List<AbstractWindowManager> _opened = new List<AbstractWindowManager>();

        public WindowsController(DiContainer container)
        {
            _container = container;
        }

        public Signals.OpenSignal<T> Window<T>() => new Signals.OpenSignal<T>(this);
        public Signals.OpenSignal<T, TData> Window<T, TData>() => new Signals.OpenSignal<T, TData>(this);

        internal void Open<T>(Action<T> open)
        {
            var window = _container.Resolve<T>();
            var manager = (AbstractWindowManager)(object)window;
            if (_opened.Remove(manager)) manager.Unlisten();
            open(window);
            manager.Listen();
            manager.Show();
            _opened.Add(manager);
        }

        internal void Back()
        {
            if (_opened.Count == 0) return;
            var top = _opened[_opened.Count - 1];
            _opened.RemoveAt(_opened.Count - 1);
            top.Unlisten();
            top.Hide();
        }

        public void CloseAll()
        {
            while (_opened.Count > 0) Back();
        }
    }
}

namespace Acme.Gui.Signals
{
    public class OpenSignal<T>
    {
        private readonly Controllers.WindowsController _windows;

        public OpenSignal(Controllers.WindowsController windows)
        {
            _windows = windows;
        }

        public void Fire() => _windows.Open<T>(window => { });
    }

    public class OpenSignal<T, TData>
    {
        private readonly Controllers.WindowsController _windows;

        public OpenSignal(Controllers.WindowsController windows)
        {
            _windows = windows;
        }

        public void Fire(TData data) => _windows.Open<T>(window => (window as IOpen<TData>)?.Open(data));
    }

    public class OnBack
    {
        private readonly Controllers.WindowsController _windows;

        public OnBack(Controllers.WindowsController windows)
        {
            _windows = windows;
        }

        public void Fire() => _windows.Back();
    }
}
