// Calls go to the box web server, which hands them on to the runtime management server.
async function postJson(url, body) {
    const response = await fetch(url, { method: "POST", headers: { "Content-Type": "application/json" }, body: body === undefined ? undefined : JSON.stringify(body) });
    if (!response.ok) alert(await response.text());
    return response;
}
