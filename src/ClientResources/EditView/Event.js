// Editor script of the Event criterion, loaded by the host's criterion editor from the ScriptUrl;
// the editor's own widgets for the model's properties are used as they are.
define([], function () {
    return {};
});
