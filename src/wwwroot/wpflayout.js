// The browser side of WpfLayout: every function its C# code calls through IJSRuntime.
(function () {
    window.getBounds = function (element) {
        if (!element) return null;
        const rect = element.getBoundingClientRect();
        return { x: rect.x, y: rect.y, width: rect.width, height: rect.height };
    };

    window.getScreenSize = function () {
        return { width: window.innerWidth, height: window.innerHeight };
    };

    window.forwardClickEvent = function (id) {
        const element = document.getElementById(id);
        if (element) element.click();
    };

    window.startCapture = function (element, pointerId) {
        element.setPointerCapture(pointerId);
    };

    // Given a checkbox's wrapper, sets or clears the indeterminate mark of the checkbox inside it.
    window.setIndeterminate = function (element, value) {
        const box = element.matches('input[type=checkbox]') ? element : element.querySelector('input[type=checkbox]');
        if (box) box.indeterminate = value;
    };

    window.getUserAgent = function () {
        return navigator.userAgent;
    };

    window.getAppVersion = function () {
        return navigator.appVersion;
    };

    window.openLink = function (url, target) {
        window.open(url, target);
    };

    let isBeforeUnloadInstalled = false;
    window.installBeforeUnloadListener = function () {
        if (!isBeforeUnloadInstalled) {
            isBeforeUnloadInstalled = true;
            window.addEventListener('beforeunload', function () {
                DotNet.invokeMethodAsync('WpfLayout', 'OnBeforeUnloadTriggered');
            });
        }
        DotNet.invokeMethodAsync('WpfLayout', 'OnBeforeUnloadListenerInstalled', true);
    };

    window.downloadFileFromStream = async function (fileName, streamRef) {
        const buffer = await streamRef.arrayBuffer();
        const url = URL.createObjectURL(new Blob([buffer]));
        const anchor = document.createElement('a');
        anchor.href = url;
        anchor.download = fileName ?? '';
        anchor.click();
        anchor.remove();
        URL.revokeObjectURL(url);
    };

    // Scrolls the index-th element that matches the selector inside the given element into view.
    window.scrollIntoView = function (element, selector, index) {
        const item = element.querySelectorAll(selector)[index];
        if (item) item.scrollIntoView({ block: 'nearest' });
    };
})();
