// Asks for each parameter of the function and runs it with the given values.
async function openGlobalFunctionModal(name) {
    const functions = await (await fetch("/api/functions/" + encodeURIComponent(name))).json();
    const definition = (Array.isArray(functions) ? functions : [functions]).find(f => f && (f.Name || f.name) === name) || {};
    const values = {};
    for (const parameter of definition.Parameters || definition.parameters || []) {
        const parameterName = parameter.ParameterName || parameter.parameterName || parameter.Name || parameter.name;
        const value = prompt(name + ": " + parameterName);
        if (value === null) return;
        values[parameterName] = value;
    }
    const response = await postJson("/api/functions/" + encodeURIComponent(name), values);
    if (response.ok) alert(await response.text());
}
