/*
 * Base for view models that own a window, holding its title and a flag that gates closing.
 * WindowClose raises RequestClose only when the flag is set and a handler is attached.
 */
using System;

namespace Evbetro.ViewModel {
    public class GenericViewModel {
        public event EventHandler RequestClose;

        private bool _windowCloseEnable = true;
        public const string WindowCloseEnablePropertyName = "WindowCloseEnable";

        private string _windowTitle = string.Empty;
        public const string WindowTitlePropertyName = "WindowTitle";

        public GenericViewModel() {
        }

        public bool WindowCloseEnable {
            get {
                return _windowCloseEnable;
            }
            // Only subclasses can change the flag, and setting it to false makes WindowClose do
            // nothing.
            protected set {
                if (_windowCloseEnable == value) return;
                _windowCloseEnable = value;
            }
        }

        public string WindowTitle {
            get {
                return _windowTitle;
            }
            set {
                if (_windowTitle == value) return;
                _windowTitle = value;
            }
        }

        protected virtual void WindowClose() {
            // Raised with null event args, and there is no effect when there are no subscribers or
            // closing is disabled.
            if (RequestClose != null && WindowCloseEnable) RequestClose(this, null);
        }
    }
}
