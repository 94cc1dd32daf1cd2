// Stand-in for Caliburn.Micro (not served here): screens, view awareness and the single-item
// conductor (3.x shape). No WPF types: views are kept as object.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Caliburn.Micro
{
    public interface IViewAware
    {
        void AttachView(object view, object context = null);
        object GetView(object context = null);
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IClose, INotifyPropertyChanged
    {
    }

    /// <summary>Keeps the views attached to a model, one per context.</summary>
    public class ViewAware : PropertyChangedBase, IViewAware
    {
        private static readonly object DefaultContext = new object();
        private readonly Dictionary<object, object> views = new Dictionary<object, object>();

        /// <summary>Set by the view layer when a view that can close itself is attached.</summary>
        internal Action<bool?> CloseAction { get; set; }

        public void AttachView(object view, object context = null)
        {
            // Only the view is stored: unlike Caliburn.Micro, attaching schedules no OnViewLoaded
            // call and raises no ViewAttached event, so OnViewLoaded runs only when the view layer
            // calls RaiseViewLoaded.
            views[context ?? DefaultContext] = view;
        }

        public object GetView(object context = null)
        {
            object view;
            views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnViewLoaded(object view) { }

        internal void RaiseViewLoaded(object view) => OnViewLoaded(view);
    }

    public class Screen : ViewAware, IScreen, IChild
    {
        private string displayName;
        private bool isActive;
        private bool isInitialized;
        private object parent;

        public Screen() => displayName = GetType().FullName;

        public virtual string DisplayName
        {
            get => displayName;
            set { displayName = value; NotifyOfPropertyChange(nameof(DisplayName)); }
        }

        public bool IsActive
        {
            get => isActive;
            private set { isActive = value; NotifyOfPropertyChange(nameof(IsActive)); }
        }

        public bool IsInitialized
        {
            get => isInitialized;
            private set { isInitialized = value; NotifyOfPropertyChange(nameof(IsInitialized)); }
        }

        public virtual object Parent
        {
            get => parent;
            set { parent = value; NotifyOfPropertyChange(nameof(Parent)); }
        }

        void IActivate.Activate()
        {
            if (IsActive)
            {
                return;
            }

            if (!IsInitialized)
            {
                IsInitialized = true;
                OnInitialize();
            }

            IsActive = true;
            OnActivate();
        }

        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !(close && IsInitialized))
            {
                return;
            }

            // Caliburn.Micro also clears the attached views when a screen is closed, but this stub
            // keeps them.
            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>Runs once, on the first activation.</summary>
        protected virtual void OnInitialize() { }

        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        /// <summary>Closes the view that registered a close action when it was attached (e.g. its window).</summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            // Caliburn.Micro first asks a parent conductor to close the screen and otherwise looks
            // for a closable view. Here only CloseAction is tried, and nothing happens if it is
            // unset.
            Execute.OnUIThread(() => CloseAction?.Invoke(dialogResult));
        }
    }

    /// <summary>Conducts one item at a time; activating the conductor activates its item.</summary>
    public class Conductor<T> : Screen where T : class
    {
        private T activeItem;

        public T ActiveItem
        {
            get => activeItem;
            set => ActivateItem(value);
        }

        public virtual void ActivateItem(T item)
        {
            if (item != null && ReferenceEquals(item, activeItem))
            {
                if (IsActive)
                {
                    (item as IActivate)?.Activate();
                }

                return;
            }

            (activeItem as IDeactivate)?.Deactivate(true);
            ChangeActiveItem(item);
        }

        protected override void OnActivate() => (activeItem as IActivate)?.Activate();

        protected override void OnDeactivate(bool close) => (activeItem as IDeactivate)?.Deactivate(close);

        private void ChangeActiveItem(T item)
        {
            if (item is IChild child)
            {
                child.Parent = this;
            }

            activeItem = item;
            if (item != null && IsActive)
            {
                (item as IActivate)?.Activate();
            }

            NotifyOfPropertyChange(nameof(ActiveItem));
        }
    }
}
