// The app shell's script (Views/Home/Index.cshtml): log in, home icons, content (grids) with their filter
// tree, the property grid, and the handlers the server-built HTML names (grid events, property editors).
var CurrentContentType = '';
var CurrentFilter = {};

function Url(action, args) {
    var q = [];
    for (var k in args) if (args[k] !== undefined && args[k] !== null) q.push(encodeURIComponent(k) + '=' + encodeURIComponent(args[k]));
    return AppRoot + 'Home/' + action + (q.length ? '?' + q.join('&') : '');
}
function Get(action, args) { return fetch(Url(action, args), { credentials: 'same-origin' }); }
function GetJson(action, args) { return Get(action, args).then(function (r) { return r.json(); }); }
function Status(s) { document.getElementById('status').textContent = s || ''; }

// innerHTML runs no scripts: run a partial view's scripts (the grids') after inserting it
function SetHtml(el, html) {
    el.innerHTML = html;
    Array.prototype.forEach.call(el.querySelectorAll('script'), function (old) {
        var s = document.createElement('script'); s.text = old.text; old.parentNode.replaceChild(s, old);
    });
}
function LoadInto(id, action, args) {
    return Get(action, args).then(function (r) { return r.text(); }).then(function (h) { SetHtml(document.getElementById(id), h); });
}

// on load: a database older than the program (or a new, empty one) is brought up to date table by table
// (AjaxNextValidateDatabaseColumn) before anyone logs in
function CheckDatabase() {
    var btn = document.getElementById('loginbutton'); btn.disabled = true;
    function Next(restart) {
        return GetJson('AjaxNextValidateDatabaseColumn', { RestartValidation: restart }).then(function (r) {
            if (!r.success) { Status('Database: ' + r.error); return; }
            Status('Updating the database: ' + r.Percent + '%');
            return r.Done ? Done() : Next(false);
        });
    }
    function Done() { Status(''); btn.disabled = false; }
    return GetJson('AjaxGetDatabaseConnectionStatus', {}).then(function (r) {
        if (!r.connectionSuccess) { Status('No database: ' + (r.retryError || '')); return; }
        return (!(r.new_dbVersion > 0) || r.new_exeVersion > r.new_dbVersion) ? Next(true) : Done();
    }).catch(function (e) { Status('Database check failed: ' + e); });
}
document.addEventListener('DOMContentLoaded', CheckDatabase);

function Login() {
    var u = document.getElementById('username').value, p = document.getElementById('password').value;
    var err = document.getElementById('loginerror'); err.textContent = '';
    GetJson('AjaxValidateUser', { sUsername: u, sPassword: p, sSaveUserLogin: 'true', sProgramStartup: 'true' }).then(function (r) {
        if (!r.success) { err.textContent = 'Login refused' + (r.error ? ': ' + r.error : r.retryError ? ': ' + r.retryError : ''); return; }
        // a login that is not kept in cookies ends the session; the next one is restored from frameURL
        var next = r.frameURL ? GetJson('AjaxRestoreSessionLogin', { ctoken: r.frameURL }) : Promise.resolve();
        return next.then(function () {
            document.getElementById('login').style.display = 'none';
            document.getElementById('app').style.display = '';
            document.getElementById('homelink').style.display = '';
            document.getElementById('logoutlink').style.display = '';
            Status(r.Username);
            return LoadInto('app', 'AjaxSelectAppSizePartialView', { ApplicationWindowWidth: window.innerWidth, ApplicationWindowHeight: window.innerHeight,
                FullAppMinWidth: 900, ForceSmallApp: false, ForceFullApp: false }).then(LoadHome);
        });
    }).catch(function (e) { err.textContent = 'Login failed: ' + e; });
}
function Logout() {
    GetJson('AjaxLogout', {}).then(function () { location.href = AppRoot; });
}

function LoadHome() {
    CurrentContentType = '';
    document.getElementById('filterpanel').innerHTML = '';
    document.getElementById('propertypanel').innerHTML = '';
    return LoadInto('content', 'AjaxGetPartialViewByContentType', { ContentType: 'HOMEALLVIEWS' }).then(function () {
        // an icon's onclick names the program's Show...() function: each opens the icon's content
        Array.prototype.forEach.call(document.querySelectorAll('#content [data-stcontent][onclick]'), function (b) {
            var fn = b.getAttribute('onclick').replace(/\(.*$/, '').trim(), ct = b.getAttribute('data-stcontent');
            if (fn && typeof window[fn] !== 'function') window[fn] = function () { return LoadContent(ct); };
        });
    });
}

// a home icon (data-stcontent) opens its content
document.addEventListener('click', function (e) {
    var b = e.target.closest ? e.target.closest('[data-stcontent]') : null;
    if (b && !b.getAttribute('onclick')) { e.preventDefault(); LoadContent(b.getAttribute('data-stcontent')); }
});

function LoadContent(ContentType) {
    CurrentContentType = ContentType; CurrentFilter = {};
    document.getElementById('propertypanel').innerHTML = '';
    LoadInto('filterpanel', 'AjaxGetFilterTreePartialView', { ContentType: ContentType });
    return LoadGrid();
}
function LoadGrid() {
    return LoadInto('content', 'AjaxGetPartialViewByContentType', { ContentType: CurrentContentType, FilterJsonString: JSON.stringify(CurrentFilter) });
}

// filter tree: the checked items of each group
function FilterChanged() {
    CurrentFilter = {};
    Array.prototype.forEach.call(document.querySelectorAll('#filterpanel input.filteritem:checked'), function (c) {
        var k = c.getAttribute('data-key'); (CurrentFilter[k] = CurrentFilter[k] || []).push(c.value);
    });
    LoadGrid();
}
function LoadFavorites(ContentType) { LoadInto('favorites', 'AjaxLoadFavoritesTree', { FilterTypeText: ContentType, FilterTypeValue: ContentType }); }
function ApplyFavorite(a) {
    try { CurrentFilter = JSON.parse(a.getAttribute('data-value')) || {}; } catch (e) { CurrentFilter = {}; }
    LoadGrid();
}

// grid events (named by the grid model)
function OnGridRendered() { }
function GridCellSelectionChanged() { }
function GridActiveCellChanged() { }
function GridColumnResized() { }
function GridColumnResizing() { }
function GridColumnFixed() { }
function GridColumnUnfixed() { }
function GridEditCellStarted() { }
function GridRowSelectionChanged(evt, ui) {
    var grid = ui.owner, id = ui.row.id;
    if (!id) return;
    LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', {
        PropertyType: grid.getAttribute('data-gridcontenttype') || '', ContentType: CurrentContentType,
        SelectedDataType: grid.getAttribute('data-gridcontenttype') || 'cysafen.BaseDataSet',
        SelectedTable: grid.getAttribute('data-dbtable') || '', SelectedRecordId: id,
        FilterJsonString: JSON.stringify(CurrentFilter)
    });
}
function GridEditCellEnded(evt, ui) {
    if (!ui.update) return;
    var span = ui.cellElement.querySelector('[data-dbcolumn]'), grid = ui.owner;
    GetJson('AjaxSetContentGridValue', {
        NewValue: ui.value, OldValue: ui.oldValue, ContentType: CurrentContentType,
        TableName: span ? span.getAttribute('data-dbtable') : grid.getAttribute('data-dbtable'),
        DbColumn: span ? span.getAttribute('data-dbcolumn') : ui.columnKey, RecordId: ui.rowID,
        IgnorePrompts: 'true', FilterJsonString: JSON.stringify(CurrentFilter)
    }).then(function (r) { Status(r.Success === false || r.success === false ? 'Not saved: ' + (r.ErrMsg || r.message || '') : 'Saved'); });
}

// property grid events and editors
function OnPropertyGridRendered() { }
function OnPropertyGridRowCollapsed() { }
function OnPropertyGridRowExpanded() { }
function AjaxSetContentPropertyValueByElement(el, PropertyName, PropertyId, ContentType, TableName, RecordId) {
    var v = el.type === 'checkbox' ? (el.checked ? 'true' : 'false') : el.value;
    if (el.oldvalue !== undefined && el.oldvalue === v && el.type !== 'checkbox') return;
    el.oldvalue = v;
    return GetJson('AjaxSetContentPropertyValue', {
        NewValue: v, PropertyName: PropertyName, PropertyId: PropertyId, ContentType: ContentType,
        TableName: TableName, RecordId: RecordId, FilterJsonString: JSON.stringify(CurrentFilter)
    }).then(function (r) {
        Status(r.Success ? 'Saved' : 'Not saved: ' + (r.ErrMsg || ''));
        if (r.Success && CurrentContentType) LoadGrid();   // the grid reads the change back
    });
}
function SetContentPropertyValueOnEnterKey(el, PropertyName, PropertyId, DataType, TableName, RecordId) {
    var e = window.event;
    if (e && e.key === 'Enter') { e.preventDefault(); AjaxSetContentPropertyValueByElement(el, PropertyName, PropertyId, CurrentContentType, TableName, RecordId); }
}
function ToggleDropdownVisible(id) { var p = document.getElementById(id); if (p) p.style.display = p.style.display === 'none' ? '' : 'none'; }

// editor partials (Views/PropertyEditors)
function EditorSave(el, v) {
    var d = el.closest('.propertyeditor');
    return AjaxSetContentPropertyValueByElement({ value: v }, d.getAttribute('data-propertyid'), d.getAttribute('data-propertyid'), CurrentContentType, d.getAttribute('data-table'), d.getAttribute('data-recordid'));
}
function SaveEditorValue(b) { EditorSave(b, b.closest('.propertyeditor').querySelector('.editorvalue').value); }
function SaveEditorChecked(b) {
    var v = Array.prototype.map.call(b.closest('.propertyeditor').querySelectorAll('input.editoritem:checked'), function (c) { return c.value; });
    EditorSave(b, v.join(','));
}
function UploadEditorImage(inp) {
    var f = inp.files[0]; if (!f) return;
    var rd = new FileReader(); rd.onload = function () { EditorSave(inp, rd.result); }; rd.readAsDataURL(f);
}
