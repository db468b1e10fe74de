// A writable value is changed by clicking it; the new value is set through the box's data API.
document.addEventListener("click", async event => {
    const value = event.target.closest('.variable-row[data-writable="true"] .variable-value');
    if (!value) return;
    const name = value.parentElement.dataset.name;
    const text = prompt(name, value.textContent);
    if (text === null) return;
    const response = await postJson("/api/data", { ScalarInstructions: [{ DataSourceName: name, OpCode: "Set", Data: text }] });
    if (response.ok) value.textContent = text;
});
