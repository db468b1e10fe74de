async function activateBoard(id) {
    if ((await postJson("/api/activate?id=" + encodeURIComponent(id))).ok) location.reload();
}
