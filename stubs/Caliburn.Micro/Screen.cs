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

    public interface IGuardClose
    {
        void CanClose(Action<bool> callback);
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

    public interface IScreen : IHaveDisplayName, IActivate, IDeactivate, IGuardClose, IClose, INotifyPropertyChanged
    {
    }

    /// <summary>Implemented by conductors so that a child's TryClose can ask its parent to close it.</summary>
    internal interface IClosesItems
    {
        void CloseItem(object item);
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
            views[context ?? DefaultContext] = view;
            OnViewAttached(view, context);
        }

        public object GetView(object context = null)
        {
            object view;
            views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        protected virtual void OnViewAttached(object view, object context) { }

        protected virtual void OnViewLoaded(object view) { }

        protected virtual void OnViewReady(object view) { }

        internal void RaiseViewLoaded(object view) => OnViewLoaded(view);

        internal void RaiseViewReady(object view) => OnViewReady(view);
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

            IsActive = false;
            OnDeactivate(close);
        }

        /// <summary>Runs once, on the first activation.</summary>
        protected virtual void OnInitialize() { }

        protected virtual void OnActivate() { }

        protected virtual void OnDeactivate(bool close) { }

        public virtual void CanClose(Action<bool> callback) => callback(true);

        /// <summary>
        /// Closes what hosts this screen: the parent conductor if there is one, else the view that
        /// registered a close action when it was attached (e.g. its window).
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            Execute.OnUIThread(() =>
            {
                if (Parent is IClosesItems conductor)
                {
                    conductor.CloseItem(this);
                }
                else
                {
                    CloseAction?.Invoke(dialogResult);
                }
            });
        }
    }

    /// <summary>Conducts one item at a time; activating the conductor activates its item.</summary>
    public class Conductor<T> : Screen, IClosesItems where T : class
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

            CloseActive(() => ChangeActiveItem(item));
        }

        public virtual void DeactivateItem(T item, bool close)
        {
            if (item == null || !ReferenceEquals(item, activeItem))
            {
                return;
            }

            if (close)
            {
                CloseActive(() => ChangeActiveItem(null));
            }
            else
            {
                (item as IDeactivate)?.Deactivate(false);
            }
        }

        public override void CanClose(Action<bool> callback)
        {
            if (activeItem is IGuardClose guard)
            {
                guard.CanClose(callback);
            }
            else
            {
                callback(true);
            }
        }

        protected override void OnActivate() => (activeItem as IActivate)?.Activate();

        protected override void OnDeactivate(bool close) => (activeItem as IDeactivate)?.Deactivate(close);

        void IClosesItems.CloseItem(object item)
        {
            if (item is T typed)
            {
                DeactivateItem(typed, true);
            }
        }

        private void CloseActive(Action then)
        {
            var previous = activeItem;
            if (previous == null)
            {
                then();
                return;
            }

            Action<bool> closeIfAllowed = canClose =>
            {
                if (canClose && ReferenceEquals(previous, activeItem))
                {
                    (previous as IDeactivate)?.Deactivate(true);
                    then();
                }
            };

            if (previous is IGuardClose guard)
            {
                guard.CanClose(closeIfAllowed);
            }
            else
            {
                closeIfAllowed(true);
            }
        }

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
