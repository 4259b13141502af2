// Makes window.external forward each public method of the host's external object to the proxy.
(function () {
    var proxy = window.chromeExternalProxy;
    var external = {};
    proxy.GetMethodNames(location.href, !window.parent || window.parent === window).split(',').forEach(function (name) {
        if (name) {
            external[name] = function () {
                return proxy.Invoke(name, JSON.stringify(Array.prototype.slice.call(arguments)));
            };
        }
    });
    window.external = external;
})();
