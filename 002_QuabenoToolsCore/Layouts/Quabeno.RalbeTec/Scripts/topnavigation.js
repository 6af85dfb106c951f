/* RalbeTec top navigation: a link the provider marks with "#lansconewtab" opens its URL in a new tab. */
(function () {
    var marker = "#lansconewtab";

    function markNewTabLinks() {
        var links = document.getElementsByTagName("a");
        for (var i = 0; i < links.length; i++) {
            var href = links[i].getAttribute("href");
            if (href && href.length > marker.length && href.substring(href.length - marker.length) === marker) {
                links[i].setAttribute("href", href.substring(0, href.length - marker.length));
                links[i].setAttribute("target", "_blank");
            }
        }
    }

    if (document.readyState === "loading") {
        document.addEventListener("DOMContentLoaded", markNewTabLinks);
    } else {
        markNewTabLinks();
    }
})();
