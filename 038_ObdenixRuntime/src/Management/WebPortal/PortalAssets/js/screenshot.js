// A click takes a new screenshot (r=1); the time keeps the browser from showing its cached image.
function refreshScreenshot() {
    document.getElementById("screenshot-image").src = "/images/screenshot.png?r=1&t=" + Date.now();
}
