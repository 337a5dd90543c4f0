// The library's browser functions, called by its components through IJSRuntime.
(function () {
    const $ = (selector) => selector ? document.querySelector(selector) : null;
    const byId = (id) => document.getElementById(id);

    window.app = {
        // Starts with the menu collapsed on small screens.
        leftMenuCollapsed: function () {
            if (window.innerWidth < 992) document.body.classList.add('sidebar-collapse');
        },
        // The AdminLTE toggles: the left menu (pushmenu) and the right panel (control-sidebar).
        initializePushmenu: function () {
            if (window.app.pushmenuReady) return;
            window.app.pushmenuReady = true;
            document.addEventListener('click', function (e) {
                if (e.target.closest('[data-widget="pushmenu"]')) {
                    e.preventDefault();
                    document.body.classList.toggle(window.innerWidth < 992 ? 'sidebar-open' : 'sidebar-collapse');
                } else if (e.target.closest('[data-widget="control-sidebar"]')) {
                    e.preventDefault();
                    document.body.classList.toggle('control-sidebar-slide-open');
                }
            });
        },
        toggleFullScreen: function () {
            if (document.fullscreenElement) document.exitFullscreen();
            else document.documentElement.requestFullscreen();
        }
    };

    window.generics = {
        copyClipboard: (text) => navigator.clipboard.writeText(text ?? ''),
        focusHeader: function (ids) {
            for (const id of [].concat(ids)) { const el = byId(id); if (el) { el.focus(); return; } }
        },
        backTop: () => window.scrollTo({ top: 0, behavior: 'smooth' }),
        // Shows the back-to-top button once the page has been scrolled.
        setBackTop: function () {
            window.addEventListener('scroll', function () {
                const button = byId('btn-back-to-top');
                if (button) button.style.display = window.scrollY > 20 ? 'block' : 'none';
            });
        },
        changeButtonTable: function (id, showText, hideText) {
            const button = byId(id);
            if (button) button.innerText = button.innerText === showText ? hideText : showText;
        },
        CerrarModal: (id) => byId(id)?.click(),
        focusCloseButtonModal: (id) => byId(id)?.focus(),
        onSortCircle: function (id, color, rel, label) {
            document.querySelectorAll('[rel="' + rel + '"]').forEach(function (el) {
                if (el.id !== id) { el.style.backgroundColor = 'white'; el.setAttribute('is-active', 'false'); }
            });
            const el = byId(id);
            if (el) el.setAttribute('aria-label', label);
        }
    };

    window.mmJs = {
        elementClick: (selector) => $(selector)?.click()
    };

    window.focusOn = (selector) => $(selector)?.focus();
    window.setFocusToToggleButton = () => byId('dropdownButtonLoginInfo')?.focus();
    window.openToggleHeader = (id) => byId(id)?.classList.toggle('show');
    window.BodyModalstate = (open) => document.body.classList.toggle('modal-open', !!open);
    window.tabModal = (id) => byId(id)?.focus();
    window.focusCloseModal = (id) => byId(id)?.focus();
    window.closeModal = (id) => byId(id)?.click();
    window.SetAttrValue = function (selector, attribute, value) { const el = $(selector); if (el) el[attribute] = value; };
    window.SetInnerHtml = function (selector, value) { const el = $(selector); if (el) el.innerHTML = value; };
    window.getTextContent = (element) => element?.textContent ?? '';
    window.inputFileOnClick = (id) => byId(id)?.click();

    // Draws a chart.js chart into the canvas of that id (a new config replaces the old chart).
    window.setupChart = function (id, config) {
        const canvas = byId(id);
        if (!canvas || !window.Chart) return;
        window.mmCharts = window.mmCharts || {};
        if (window.mmCharts[id]) window.mmCharts[id].destroy();
        window.mmCharts[id] = new Chart(canvas, config);
    };

    // The chosen culture, kept by the browser (read at start by the host).
    const cultureKey = 'BlazorCulture';
    window.mmCulture = {
        get: () => localStorage.getItem(cultureKey),
        set: (name) => localStorage.setItem(cultureKey, name)
    };
    window.cultura = { set: window.mmCulture.set };
})();
