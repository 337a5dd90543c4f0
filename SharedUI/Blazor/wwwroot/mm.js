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
        // Closes the Bootstrap dialog of that id (the workflow bar's, once a route is saved).
        CerrarModal: (id) => { const el = byId(id); if (el && window.bootstrap) bootstrap.Modal.getOrCreateInstance(el).hide(); },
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

// Saves a stream from .NET (DotNetStreamReference) as a file the browser downloads.
window.downloadFileFromStream = async function (fileName, streamRef) {
    const url = URL.createObjectURL(new Blob([await streamRef.arrayBuffer()]));
    const anchor = document.createElement('a');
    anchor.href = url;
    anchor.download = fileName ?? '';
    anchor.click();
    URL.revokeObjectURL(url);
};

// The method form: the registry of its control components by method prefix, its own
// scripts, and the helpers its components call.
(function () {
    const $ = (selector) => selector ? document.querySelector(selector) : null;
    const controls = {};   // prefix -> { clientId: DotNetObjectReference }
    const keys = {};       // "methodOid_key" -> DotNetObjectReference
    const scripts = {};    // prefix -> the method's script

    window.mmJs = window.mmJs || {};
    mmJs.dotNetHelper = {
        addControl: function (reference, clientId, prefix) {
            (controls[prefix] = controls[prefix] || {})[clientId] = reference;
        },
        addControlKey: function (prefix, clientId, key) {
            const reference = controls[prefix] && controls[prefix][clientId];
            if (reference) keys[key] = reference;
        },
        count: (prefix) => Object.keys(controls[prefix] || {}).length,
        clear: function (prefix) {
            if (prefix === 'ControlsManager') Object.keys(controls).forEach(p => delete controls[p]);
            else delete controls[prefix];
        },
        // The component of a control, by its page id or its "methodOid_key".
        get: (id) => keys[id] || Object.values(controls).map(c => c[id]).find(r => r),
        // Raises a DOM event on the element, so scripts listening for it see values set from .NET.
        trigger: function (selector, eventName) {
            const element = $(selector);
            if (element) element.dispatchEvent(new Event(eventName, { bubbles: true }));
        },
        // Removes a file marked to be deleted from a file control.
        fileChangeRemove: function (clientId, prefix, file) {
            const reference = controls[prefix] && controls[prefix][clientId];
            return reference ? reference.invokeMethodAsync('FileRemove', file) : null;
        }
    };

    // Runs a method's script: its lines refer to the controls' elements, whose components answer
    // through mmJs.dotNetHelper.get(id).invokeMethodAsync('GetVal' | 'SetVal' | ...).
    mmJs.loadMethodJs = function (prefix, code) {
        scripts[prefix] = code;
        try { new Function(code)(); } catch (e) { console.error('Method script ' + prefix + ': ' + e.message); }
    };
    mmJs.copyMethodJs = (prefix) => navigator.clipboard.writeText(scripts[prefix] || '');
    mmJs.setAttribute = function (selector, name, value) { const el = $(selector); if (el) el.setAttribute(name, value); };
    mmJs.getAttribute = (selector, name) => $(selector)?.getAttribute(name) ?? '';
    mmJs.focusElement = (selector) => $(selector)?.focus();
    mmJs.describeInput = function (selector, labelId) {
        const el = $(selector);
        if (el && labelId && document.getElementById(labelId)) el.setAttribute('aria-labelledby', labelId);
    };

    // The saving modal of a method form shows itself while the form saves; the page behind it stops scrolling.
    window.OpenSavingModal = (open) => document.body.classList.toggle('modal-open', !!open);
    window.focusSummaryErrorElement = (id) => document.getElementById(id)?.focus();
})();
