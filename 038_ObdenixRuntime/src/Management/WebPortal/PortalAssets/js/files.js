// Replaces a resource of the visualization with a file of the same kind, through the box web server.
function uploadResource(id, resid, extension) {
    const input = document.createElement("input");
    input.type = "file";
    if (extension) input.accept = "." + extension;
    input.onchange = async () => {
        if (!input.files.length) return;
        const form = new FormData();
        form.append("file", input.files[0]);
        const response = await fetch("/resourceupload?id=" + encodeURIComponent(id) + "&resid=" + encodeURIComponent(resid), { method: "POST", body: form });
        if (!response.ok) alert(await response.text());
    };
    input.click();
}
