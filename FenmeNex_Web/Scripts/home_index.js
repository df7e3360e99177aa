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
    if (!el) return;
    el.innerHTML = html;
    Array.prototype.forEach.call(el.querySelectorAll('script'), function (old) {
        var s = document.createElement('script'); s.text = old.text; old.parentNode.replaceChild(s, old);
    });
}
// only the last load asked for goes in (an earlier one answering later, e.g. the grid clicked before, is dropped)
var LoadCount = {};
function LoadInto(id, action, args) {
    var n = LoadCount[id] = (LoadCount[id] || 0) + 1;
    return Get(action, args).then(function (r) { return r.text(); }).then(function (h) { if (LoadCount[id] === n) SetHtml(document.getElementById(id), h); });
}

// on load: a database older than the program (or a new, empty one) is brought up to date table by table
// (AjaxNextValidateDatabaseColumn) before anyone logs in
function CheckDatabase() {
    var btn = document.getElementById('loginbutton'); if (!btn) return;   // the AI chat's full-page window has no login
    btn.disabled = true;
    function Next(restart) {
        return GetJson('AjaxNextValidateDatabaseColumn', { RestartValidation: restart }).then(function (r) {
            if (!r.success) { Status('Database: ' + r.error); return; }
            Status('Updating the database: ' + r.Percent + '%');
            return r.Done ? Done() : Next(false);
        });
    }
    function Done() { Status(''); btn.disabled = false; }
    return GetJson('AjaxGetDatabaseConnectionStatus', {}).then(function (r) {
        if (!r.connectionSuccess || r.error) { Status(r.error || 'No database: ' + (r.retryError || '')); return; }
        return (!(r.new_dbVersion > 0) || r.new_exeVersion > r.new_dbVersion) ? Next(true) : Done();
    }).catch(function (e) { Status('Database check failed: ' + e); });
}
document.addEventListener('DOMContentLoaded', CheckDatabase);

function Login() {
    var u = document.getElementById('username').value, p = document.getElementById('password').value;
    var err = document.getElementById('loginerror'); err.textContent = '';
    GetJson('AjaxValidateUser', { sUsername: u, sPassword: p, sSaveUserLogin: 'true', sProgramStartup: 'true' }).then(function (r) {
        if (!r.success) { err.textContent = 'Login refused' + (r.error ? ': ' + r.error : r.retryError ? ': ' + r.retryError : ''); return; }
        LoggedInUserId = r.UserId;
        // a login that is not kept in cookies ends the session; the next one is restored from frameURL
        var next = r.frameURL ? GetJson('AjaxRestoreSessionLogin', { ctoken: r.frameURL }) : Promise.resolve();
        return next.then(function () {
            document.getElementById('login').style.display = 'none';
            document.getElementById('app').style.display = '';
            document.getElementById('logoutlink').style.display = '';
            Status(r.Username);
            return LoadInto('app', 'AjaxSelectAppSizePartialView', { ApplicationWindowWidth: window.innerWidth, ApplicationWindowHeight: window.innerHeight,
                FullAppMinWidth: 900, ForceSmallApp: false, ForceFullApp: false }).then(CheckLicenses).then(LoadImageCache);
        });
    }).catch(function (e) { err.textContent = 'Login failed: ' + e; });
}
// the licence check (st's CheckSufficientLicenses): without enough licences only the Users and User Licenses grids open
function CheckLicenses() {
    return GetJson('AjaxCheckUserLicenses', { NumChecks: 0 }).then(function (r) {
        if (r.IsMayProceed) {
            if (document.getElementById('licensecheck')) document.getElementById('licensecheck').remove();
            document.getElementById('homelink').style.display = '';
            document.getElementById('toollinks').style.display = '';
            return LoadHome();
        }
        var d = document.getElementById('licensecheck') || document.getElementById('app').insertBefore(Object.assign(document.createElement('div'), { id: 'licensecheck', className: 'error' }), document.getElementById('app').firstChild);
        d.innerHTML = '<pre></pre><button type="button" onclick="LoadContent(\'USERSGRID\')">Users</button> <button type="button" onclick="LoadContent(\'LICENSESGRID\')">User Licenses</button>';
        d.firstChild.textContent = r.Success === false ? r.Message : r.LicenseCheckMssg;
        return LoadContent('LICENSESGRID');
    });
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
            if (fn && typeof window[fn] !== 'function') window[fn] = function () { return OpenIcon(fn, ct); };
        });
    });
}

// a home icon (data-stcontent) opens its content
document.addEventListener('click', function (e) {
    var b = e.target.closest ? e.target.closest('[data-stcontent]') : null;
    if (b && !b.getAttribute('onclick')) { e.preventDefault(); LoadContent(b.getAttribute('data-stcontent')); }
});

// the home icons' tags (cysafen HomeIconLists) and the content type the controller takes for each
var IconContent = { PROJECTTASKSGRID: 'PROJTASKGRID', TIMELOGSGRID: 'TIMELOGGRID', TIMESHEETGRID: 'TIMESHEET', TIMELOGSCALENDAR: 'TIMELOGCALENDAR',
    TIMELOGSCHART: 'TIMELOGCHART', EXPENSESGRID: 'EXPENSEGRID', EXPENSESCALENDAR: 'EXPENSECALENDAR', EXPENSESCHART: 'EXPENSECHART',
    PROJECTREVENUECHARTVIEW: 'PROJECTREVENUECHART', BILLINGRATESGRIDVIEW: 'BILLINGRATESGRID', HOLIDAYSGRIDVIEW: 'HOLIDAYSGRID',
    SCRIPTSGRIDVIEW: 'SCRIPTGRID', EXPENSETEMPLATEGRIDVIEW: 'EXPENSETEMPLATEGRID', REPORTS: 'REPORTVIEW', SCANBARCODES: 'BARCODESCAN',
    WIPGRID: 'WIP_GROUP_PROJ', WIPEMPLOYEEGRID: 'WIP_GROUP_EMPL', RACHART: 'RA_RESALLOCBAR', RAEMPLCHART: 'RA_AVAILBAR', QBINTEGRATION: 'QUICKBOOKS' };
var IconPages = { ShowFenmeNexWebsite: 'About', ShowFenmeNexVideoWebpage: 'About', ShowYouTubeWebpage: 'About', ShowFenmeNexContactWebpage: 'Contact' };
function OpenIcon(fn, ct) {
    if (IconPages[fn]) return LoadPanel('content', IconPages[fn], {});
    if (fn === 'ShowProjectAssistant') return ShowProjectAssistant();
    if (fn === 'ShowMsProjectIntegration') return ShowImportExport('xml-project');
    if (ct === 'REPORTS') return ShowReports();
    return LoadContent(IconContent[ct] || ct);
}
function LoadPanel(id, action, args) { document.getElementById('filterpanel').innerHTML = ''; document.getElementById('propertypanel').innerHTML = ''; return LoadInto(id, action, args); }

// a content type, with the filter given (a menu's new window) or none; the filter tree's boxes show the filter
function LoadContent(ContentType, Filter) {
    CurrentContentType = ContentType; CurrentFilter = Filter || {}; CurrentSettings = '';
    document.getElementById('propertypanel').innerHTML = '';
    LoadInto('filterpanel', 'AjaxGetFilterTreePartialView', { ContentType: ContentType }).then(CheckFilterBoxes);
    return LoadGrid();
}
function LoadGrid() {
    if (CurrentContentType === 'REPORTVIEW') { var rv = document.querySelector('#content .reportview'); return rv ? RunReport(rv.getAttribute('data-pathname')) : Promise.resolve(); }
    return LoadInto('content', 'AjaxGetPartialViewByContentType', { ContentType: CurrentContentType, LayoutString: GridLayout[CurrentContentType] || '', FilterJsonString: JSON.stringify(CurrentFilter), SettingsJsonString: CurrentSettings });
}

// filter tree: the checked items of each group
function FilterChanged() {
    CurrentFilter = {};
    Array.prototype.forEach.call(document.querySelectorAll('#filterpanel input.filteritem:checked'), function (c) {
        var k = c.getAttribute('data-key'); (CurrentFilter[k] = CurrentFilter[k] || []).push(c.value);
    });
    LoadGrid();
}
// favorites (st's OpenFilterFavoritesDialog): a filter type's records, those in its "Favorites-<type>" filter ticked;
// Apply filters the view by the ticked ones (none: all)
function LoadFavorites(FilterType) { return LoadInto('favorites', 'AjaxLoadFavoritesTree', { FilterTypeText: FilterType, FilterTypeValue: FilterType }).then(CheckFilterBoxes); }
function ApplyFavorite(b) {
    var d = b.closest('.favoritestree'), k = 'Favorites-' + d.getAttribute('data-favoritetype');
    CurrentFilter[k] = Array.prototype.map.call(d.querySelectorAll('input.filteritem:checked'), function (c) { return c.value; });
    if (!CurrentFilter[k].length) delete CurrentFilter[k];
    return LoadGrid();
}

// grid events (named by the grid model)
function OnGridRendered(evt) { DrawGanttBars(evt.target); }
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
    SelectedRecord = { table: grid.getAttribute('data-dbtable') || '', id: id };
    LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', {
        PropertyType: grid.getAttribute('data-gridcontenttype') || '', ContentType: CurrentContentType,
        SelectedDataType: grid.getAttribute('data-gridcontenttype') || 'cysafen.BaseDataSet',
        SelectedTable: grid.getAttribute('data-dbtable') || '', SelectedRecordId: id,
        FilterJsonString: JSON.stringify(CurrentFilter)
    });
}
function GridEditCellEnded(evt, ui) {
    if (!ui.update) return;
    var span = ui.cellElement.querySelector('[data-dbcolumn]'), grid = ui.owner, a = {
        NewValue: ui.value, OldValue: ui.oldValue, ContentType: CurrentContentType,
        TableName: span ? span.getAttribute('data-dbtable') : grid.getAttribute('data-dbtable'),
        DbColumn: span ? span.getAttribute('data-dbcolumn') : ui.columnKey, RecordId: ui.rowID,
        IgnorePrompts: 'false', FilterJsonString: JSON.stringify(CurrentFilter)
    };
    return Post('AjaxSetContentGridValue', a).then(function Set(r) {
        // the rules' Prompts asked as st asks them: once each is agreed to, where the rules allow it, the value is set past them
        var p = r.Prompts ? JSON.parse(r.Prompts) : [];
        if (p.length && p.every(AskPrompt) && r.ValueChanged) { a.IgnorePrompts = 'true'; return Post('AjaxSetContentGridValue', a).then(Set); }
        Status(r.Success === false || r.success === false ? 'Not saved: ' + (r.ErrMsg || r.message || '') : r.ValueSet ? 'Saved' : 'Not saved');
        if (!r.ValueSet) return LoadGrid();   // the cell shows what is stored
    });
}

// property grid events and editors
function OnPropertyGridRendered() { }
function OnPropertyGridRowCollapsed() { }
function OnPropertyGridRowExpanded() { }
function AjaxSetContentPropertyValueByElement(el, PropertyName, PropertyId, ContentType, TableName, RecordId) {
    var v = el.type === 'checkbox' ? (el.checked ? 'true' : 'false') : el.value;
    if (el.oldvalue !== undefined && el.oldvalue === v && el.type !== 'checkbox') return;
    el.oldvalue = v;
    return Post('AjaxSetContentPropertyValue', {
        NewValue: v, PropertyName: PropertyName, PropertyId: PropertyId, ContentType: ContentType,
        TableName: TableName, RecordId: RecordId, FilterJsonString: JSON.stringify(CurrentFilter)
    }).then(function (r) {
        Status(r.Success ? 'Saved' : 'Not saved: ' + (r.ErrMsg || ''));
        if (r.Success && CurrentContentType) LoadGrid();   // the grid reads the change back
        // and the panel showing the record is built again (as a row click builds it): choices that follow the value are current
        var p = document.querySelector('#propertypanel .propertygrid'), f = document.querySelector('#propertypanel :focus');
        if (r.Success && p && p.getAttribute('data-table') === TableName && p.getAttribute('data-recordid') === RecordId && CurrentContentType !== 'REPORTVIEW')
            LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'cysafen.BaseDataSet', ContentType: CurrentContentType, SelectedDataType: 'cysafen.BaseDataSet', SelectedTable: TableName,
                SelectedRecordId: RecordId, FilterJsonString: JSON.stringify(CurrentFilter) }).then(function () { var e = f && f.id && document.getElementById(f.id); if (e) e.focus(); });   // the field gone to keeps the focus
    });
}
// a grid cell's check box sets its record's property
function AjaxSetContentPropertyValue(NewValue, PropertyName, PropertyId, ContentType, TableName, RecordId) {
    return AjaxSetContentPropertyValueByElement({ value: String(NewValue) }, PropertyName, PropertyId, ContentType, TableName, RecordId);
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

// ---- the other screens (Views/Home/*PartialView, Views/Shared, "Views/Project Assistant")
function Post(action, args) {
    var f = new URLSearchParams(); for (var k in args) if (args[k] !== undefined && args[k] !== null) f.append(k, args[k]);
    return fetch(AppRoot + 'Home/' + action, { method: 'POST', credentials: 'same-origin', body: f }).then(function (r) { return r.json(); });
}
function Show(id, s) { var el = document.getElementById(id); if (el) el.textContent = s; }
function OpenRecord(table, id) {
    LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'cysafen.BaseDataSet', ContentType: CurrentContentType,
        SelectedDataType: 'cysafen.BaseDataSet', SelectedTable: table, SelectedRecordId: id, FilterJsonString: JSON.stringify(CurrentFilter) });
}

// calendar: the events by day; a double-click on a day (not on an item) makes a record there at 08:00, as st's calendar does
function RenderCalendar(el, events) {
    var days = {};
    (events || []).forEach(function (e) { var d = String(e.start || '').substr(0, 10); (days[d] = days[d] || []).push(e); });
    var h = '<table class="calendar"><tr><th>Day</th><th>Items</th></tr>';
    Object.keys(CalendarDays(days)).sort().forEach(function (d) {
        h += '<tr data-day="' + d + '" ondragover="event.preventDefault()" ondrop="CalendarDrop(event, this)" ondblclick="NewRecord(\'\', \'' + d + '\')"><td>' + d + '</td><td>' + days[d].map(function (e) {
            var p = String(e.id || '').split('~');
            return '<a href="#" class="calendaritem" data-table="' + (p[1] || '') + '" data-id="' + (p[2] || '') + '" data-start="' + e.start + '" data-end="' + e.end + '" draggable="true" ondragstart="CalendarDragStart(event, this)" onclick="OpenRecord(this.dataset.table, this.dataset.id); return false;" ondblclick="event.stopPropagation()">'
                + String(e.title || '').replace(/</g, '&lt;') + ' ' + String(e.start || '').substr(11, 5) + '</a>';
        }).join('<br>') + '</td></tr>';
    });
    el.innerHTML = h + '</table>' + ((events || []).length ? '' : '<div>No items</div>');
}
// chart: one bar a label
function RenderChart(el, chart) {
    var d = chart && chart.data, ds = d && d.datasets && d.datasets[0];
    if (!ds || !d.labels || !d.labels.length) { el.innerHTML = '<div>No data</div>'; return; }
    var max = Math.max.apply(null, ds.data.map(function (v) { return Math.abs(v) || 0; }).concat([1e-9]));
    el.innerHTML = '<table class="chart">' + d.labels.map(function (l, i) {
        var c = Array.isArray(ds.backgroundColor) ? ds.backgroundColor[i] : ds.backgroundColor;
        return '<tr class="chartbar" title="' + String((ds.tooltips || [])[i] || '').replace(/"/g, '&quot;') + '"><td>' + String(l).replace(/</g, '&lt;') + '</td><td><div style="height:14px;background:' + (c || '#4a7') + ';width:' + Math.round(300 * Math.abs(ds.data[i] || 0) / max) + 'px"></div></td><td>' + ds.data[i] + '</td></tr>';
    }).join('') + '</table>';
}

// reports: the list of reports, each run into the content
function ShowReports() {
    CurrentContentType = 'REPORTVIEW';
    document.getElementById('propertypanel').innerHTML = '';
    document.getElementById('filterpanel').innerHTML = '<div id="reportlist">Loading reports...</div>';
    return GetJson('AjaxGetReportFolders', {}).then(function (r) {
        var items = []; try { items = JSON.parse(r.content || '[]'); } catch (e) { }
        var h = '<ul class="reports">';
        (function walk(list) { (list || []).forEach(function (m) {
            var v = (m.MenuCmd && m.MenuCmd.OpenReportByPathname) || m.pathname || '', t = String(m.text || '').replace(/</g, '&lt;');
            if (m.sub && m.sub.length) { h += '<li>' + t + '<ul>'; walk(m.sub); h += '</ul></li>'; }
            else h += '<li><a href="#" class="reportitem" data-pathname="' + String(v).replace(/"/g, '&quot;') + '" onclick="RunReport(this.dataset.pathname); return false;">' + t + '</a></li>';
        }); })(Array.isArray(items) ? items : items.Items || []);
        document.getElementById('filterpanel').innerHTML = h + '</ul>';
        document.getElementById('content').innerHTML = '<div>Choose a report</div>';
    });
}
function RunReport(pathname) {
    return LoadInto('content', 'AjaxGetPartialViewByContentType', { ContentType: 'REPORTVIEW', ValueString: pathname, FilterJsonString: JSON.stringify(CurrentFilter) });
}

// barcode scan: begin, then the required scans it asks for (BarcodeAsk, account.js; each answered in the scan box), then end
function ScanBarcode() {
    var inp = document.getElementById('barcodetext'), text = inp.value; inp.value = '';
    return (BarcodePending ? BarcodeAnswer(text) : GetJson('AjaxProcessBarcodeScanBegin', { BarcodeText: text }).then(function (r) {
        if (!r.success) throw r.message;
        return BarcodeAsk(JSON.parse(r.BcDataJsonString), 0);
    })).then(function (r) {
        if (!r) return;   // a required scan is asked
        if (!r.success) throw r.message;
        var bc = JSON.parse(r.BcDataJsonString);
        Show('barcodestatus', bc.StatusLabel_Text || '');
    }).catch(function (e) { Show('barcodestatus', 'Scan failed: ' + e); });
}
function TimerCmd(action, args) { return GetJson(action, args || {}).then(function (r) { Show('barcodestatus', r.body || r.result || r.Message || r.message || ''); }); }

// project assistant
function ShowProjectAssistant() {
    CurrentContentType = 'PROJECTASSISTANT';
    return GetJson('AjaxGetProjectCreatorObject', {}).then(function () { return LoadPanel('content', 'AjaxGetAssistantPartialView', { AssistantPanel: 'ProjectAssistant' }); });
}
function ProjectAssistantFinish() {
    var client = document.getElementById('pa_client').value, newclient = document.getElementById('pa_newclient').value;
    var pc = { ProjectCreator: { CreateProjectMethod: 1, sNewProjectName: document.getElementById('pa_newproject').value,
        sProjectTaskNames: document.getElementById('pa_tasks').value.replace(/\r?\n/g, '\r\n'), sDuplicateFromProjectId: '', sExistingProjectId: '',
        CreateClientMethod: newclient ? 1 : 2, sExistingClientId: client, sNewClientName: newclient, bBillable: document.getElementById('pa_billable').checked } };
    return Post('AjaxProjectAssistantFinish', { ProjectCreatorJsonString: JSON.stringify(pc) }).then(function (r) {
        Show('pa_status', (r.success || r.Success) ? 'Created' : 'Not created: ' + (r.message || r.Message || r.error || ''));
        if (r.FilterJsonString) { CurrentContentType = 'PROJECTSGRID'; try { CurrentFilter = JSON.parse(r.FilterJsonString); } catch (e) { } LoadGrid(); }
    });
}

// import and export
function ShowImportExport(key) {
    document.getElementById('propertypanel').innerHTML = '';
    document.getElementById('filterpanel').innerHTML = '<div class="importexport"><h3>Import</h3>'
        + '<select id="importkey"><option value="xml-project">MS Project XML tasks (onto the selected project)</option><option value="cysafen.ProjectSet">Projects (*.csv, *.xlsx)</option>'
        + '<option value="cysafen.ClientSet">Clients</option><option value="cysafen.ProjectTaskSet">Project tasks</option><option value="cysafen.TaskSet">Time logs</option><option value="cysafen.ExpenseSet">Expenses</option></select>'
        + '<input type="file" id="importfile" /><button id="importbutton" onclick="ImportFile()">Import</button><div id="importstatus"></div>'
        + '<h3>Export the content shown</h3><select id="exporttype"><option value="csv">Excel (*.csv)</option><option value="xlsx">Excel (*.xlsx)</option><option value="txt">Text</option><option value="html">HTML</option><option value="xml">MS Project XML</option></select>'
        + '<button id="exportbutton" onclick="ExportContent()">Export</button><div id="exportstatus"></div></div>';
    FillImportExportMenus(key);
    if (!CurrentContentType || CurrentContentType === 'PROJECTASSISTANT') { CurrentContentType = 'PROJECTSGRID'; CurrentFilter = {}; return LoadGrid(); }
}
var SelectedRecord = { table: '', id: '' };
function ImportFile() {
    var f = document.getElementById('importfile').files[0], key = document.getElementById('importkey').value;
    if (!f) { Show('importstatus', 'Choose a file'); return; }
    var fd = new FormData();
    var type = key === 'xml-project' ? 'text/xml' : /\.csv$/i.test(f.name) ? 'text/csv' : f.type || 'text/plain';
    fd.append(key, new Blob([f], { type: type }), f.name);
    fd.append('SelectedTableId', SelectedRecord.table); fd.append('SelectedRecordId', SelectedRecord.id);
    return fetch(AppRoot + 'Home/AjaxUploadImportFile', { method: 'POST', credentials: 'same-origin', body: fd }).then(function (r) { return r.json(); })
        .then(function (r) { Show('importstatus', r.Success ? r.Info : 'Not imported: ' + r.Message + ' ' + (r.Info || '')); if (r.Success) LoadGrid(); });
}
function ExportContent() {
    var ext = document.getElementById('exporttype').value;
    return GetJson('AjaxExportContent', { ContentType: CurrentContentType, ContentTitle: CurrentContentType, FilterJsonString: JSON.stringify(CurrentFilter),
        ExportType: ext === 'xml' ? 'MSPROJECTXML' : ext.toUpperCase(), ExportFileExt: ext }).then(function (r) {
        if (!r.Success && !r.success) { Show('exportstatus', 'Not exported: ' + (r.Message || r.message)); return; }
        var a = document.createElement('a'); a.href = 'data:' + (r.ContentType || 'application/octet-stream') + ';base64,' + r.Content; a.download = r.Filename || ('export.' + ext);
        document.body.appendChild(a); a.click(); a.remove();
        Show('exportstatus', 'Exported ' + (r.Filename || '') + ' (' + Math.round((r.Content || '').length * 3 / 4) + ' bytes)');
        window.LastExport = r;
    });
}

// AI chat: the user's model, then questions answered through the chat model
function ShowAiChat() {
    return GetJson('AjaxAiGetSelectedModelId', { AiChatSessionId: '', SelectedRecordId: '' }).then(function (r) {
        if (!r.success) { LoadPanel('content', 'AjaxGetPartialViewByContentType', { ContentType: 'AICHAT' }); return; }
        CurrentContentType = 'AICHAT';
        return LoadPanel('content', 'AjaxGetPartialViewByContentType', { ContentType: 'AICHAT', ValueString: r.Id });
    });
}
function AiChatShowMessages(sid, mid) {
    return GetJson('AjaxAiGetChatMessageList', { AiChatSessionId: sid, AiModelSetId: mid }).then(function (r) {
        document.getElementById('aichatlog').innerHTML = (r.JsonResult || []).map(function (m) {
            return '<div class="aimsg"><b>' + String(m.participant).replace(/</g, '&lt;') + ':</b> ' + String(m.text).replace(/</g, '&lt;') + '</div>';
        }).join('');
    });
}
function AiChatSend(form) {
    var d = form.closest('.aichat'), sid = d.getAttribute('data-sessionid'), mid = d.getAttribute('data-modelsetid'), t = document.getElementById('aichattext');
    var text = t.value; t.value = ''; Status('Asking...');
    return Post('AjaxAiProcessChatSend', { AiChatSessionId: sid, AiModelSetId: mid, AiChatText: text, ClearMessagesAndBuildFromStart: 'false' }).then(function (r) {
        Status(r.success ? '' : 'Not sent: ' + r.errormessage);
        return AiChatShowMessages(sid, mid).then(function () { return AiChatApplyReply(sid, mid, r); });
    });
}

// QuickBooks Online
function QbCmd(action, args) {
    return GetJson(action, args || {}).then(function (r) {
        if (r.RedirectUrl) { location.href = r.RedirectUrl; return; }
        Show('qbstatus', (r.Success ? 'Done' : 'Failed') + (r.Error ? ': ' + r.Error : ''));
    });
}
// the choices of a run (customer query, time or expense export) in the property panel, kept per data type by the server
function QbChoices(DataType) { return LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: DataType, ContentType: DataType, SelectedDataType: DataType, SelectedTable: 'NOTABLE', SelectedRecordId: '', FilterJsonString: '{}' }); }
function QbCheckConnection() { return GetJson('AjaxRefreshQuickBooksConnection', {}).then(function (r) { Show('qbconnection', r.Success ? 'Connection ' + (r.bStillValid ? 'still valid' : 'not valid: connect') : 'Connection check failed: ' + r.Error); }); }
function QbImportCustomers() { return QbLoop('AjaxQueryQbCustomerCount', { ContentType: 'QBCUSTOMERQUERY' }, 'AjaxImportNextQBCustomer', 'AjaxEndQbCustomerImport', 'Imported'); }
function QbExport(ObjectDataType) { return QbLoop('AjaxQueryQbExportRecordCount', { ObjectDataType: ObjectDataType, FirstQuery: 'true' }, 'AjaxExportNextQBRecord', 'AjaxEndQbExportRecords', 'Exported'); }
// count, then one record a request until done, then the end step
function QbLoop(countAction, args, nextAction, endAction, verb) {
    return GetJson(countAction, args).then(function (r) {
        if (!r.Success) { Show('qbstatus', 'Failed: ' + (r.Error || '')); return; }
        var n = 0;
        function Next() { return GetJson(nextAction, args).then(function (x) {
            if (!x.Success) { Show('qbstatus', 'Failed: ' + (x.Error || '')); return; }
            n = Math.min(x.iRecord || n, r.iCount || 0); Show('qbstatus', (x.sStatus || '') + ' ' + n + ' of ' + r.iCount);
            return x.bDone || !r.iCount ? GetJson(endAction, {}).then(function (e) { Show('qbstatus', verb + ' ' + n + ' of ' + r.iCount + (e.Error ? ': ' + e.Error : '')); }) : Next();
        }); }
        return Next();
    });
}

// Google Sheets: settings, export of the content shown, import of a sheet
function ShowGoogleSheets() {
    return GetJson('AjaxGetGoogleIntegrationSettings', {}).then(function (s) {
        document.getElementById('filterpanel').innerHTML = '<div class="googlesheets"><h3>Google Sheets</h3>'
            + '<label>Service account e-mail <input id="gs_email" value="' + (s.sSaClientEmail || '') + '"></label><br><label>Project id <input id="gs_project" value="' + (s.sSaProjectId || '') + '"></label><br>'
            + '<label>Private key <textarea id="gs_key" rows="2"></textarea></label><br><label>Sign-in app client id <input id="gs_clientid" value="' + (s.sOAuthClientId || '') + '"></label><br>'
            + '<label>Client secret <input id="gs_secret" type="password"></label><br><button id="gs_save" onclick="GoogleSave()">Save settings</button>'
            + '<br>Google account: <span id="gs_account"></span> <button id="gs_signin" onclick="GoogleSignIn()">Sign in</button><button id="gs_signout" onclick="GoogleSignOut()">Sign out</button>'
            + '<br><button id="gs_export" onclick="GoogleExport()">Export the content shown</button>'
            + '<br><label>Spreadsheet URL <input id="gs_url" size="40"></label><button id="gs_tabs" onclick="GoogleTabs()">Tabs</button><select id="gs_tab"></select>'
            + '<select id="gs_type"><option value="cysafen.ProjectSet">Projects</option><option value="cysafen.ClientSet">Clients</option><option value="cysafen.ProjectTaskSet">Project tasks</option></select><button id="gs_import" onclick="GoogleImport()">Import</button><div id="gs_status"></div></div>';
        window.GoogleSettings = s; GoogleAccountStatus();
    });
}
function GoogleSave() {
    var email = document.getElementById('gs_email').value, id = document.getElementById('gs_clientid').value;
    return GetJson('AjaxSaveGoogleIntegrationSettings', { nAuthType: (email || !id ? 1 : 0) + (id ? 2 : 0), sSaClientEmail: email, sSaPrivateKey: document.getElementById('gs_key').value,
        sSaProjectId: document.getElementById('gs_project').value, sOAuthClientId: id, sOAuthClientSecret: document.getElementById('gs_secret').value }).then(function (r) { Show('gs_status', r.success ? 'Saved' : 'Not saved: ' + (r.message || '')); });
}
function GoogleExport() {
    return GetJson('AjaxExportContentToGoogleSheets', { ContentType: CurrentContentType, ContentTitle: CurrentContentType, FilterJsonString: JSON.stringify(CurrentFilter) }).then(function (r) {
        if (r.Success && r.Url) document.getElementById('gs_url').value = r.Url;
        Show('gs_status', r.Success ? 'Exported: ' + r.Url : 'Not exported: ' + (r.Message || ''));
    });
}
function GoogleTabs() {
    return GetJson('AjaxGetGoogleSheetTabs', { sSpreadsheetUrl: document.getElementById('gs_url').value }).then(function (r) {
        document.getElementById('gs_tab').innerHTML = (r.Tabs || []).map(function (t) { return '<option>' + String(t.Title || t.title || t).replace(/</g, '&lt;') + '</option>'; }).join('');
        Show('gs_status', r.Success ? (r.Tabs || []).length + ' tabs' : 'No tabs: ' + (r.Message || ''));
    });
}
function GoogleImport() {
    return GetJson('AjaxImportFromGoogleSheets', { sSpreadsheetUrl: document.getElementById('gs_url').value, sSheetName: document.getElementById('gs_tab').value,
        sRecordType: document.getElementById('gs_type').value }).then(function (r) { Show('gs_status', r.Success ? 'Imported: ' + (r.Info || '') : 'Not imported: ' + (r.Message || '')); if (r.Success) LoadGrid(); });
}

// Gantt: a task link (the selected task after another), the auto-schedule status
function AddTaskLink(ProjectTaskId, AddProjectTaskId) {
    return GetJson('AjaxAddProjectTaskLink', { ProjectTaskId: ProjectTaskId, AddProjectTaskId: AddProjectTaskId, PredecessorSection: 'true' }).then(function (r) {
        Status(r.success || r.Success ? 'Linked' : 'Not linked: ' + (r.message || r.Message || r.error || ''));
        return LoadInto('propertypanel', 'AjaxProjectTaskLinkDetailsPartialView', { ProjectTaskId: ProjectTaskId });
    });
}

// images the server names (data-image) are fetched once each and filled in
var ImageCache = {}, ImageQueue = Promise.resolve();
function FillImageFromAttributes(img) {
    var name = img.getAttribute('data-image'), px = img.getAttribute('data-image-size') || 16;
    if (!name || img.getAttribute('data-filled')) return;
    img.setAttribute('data-filled', '1');
    GetImage(name, px).then(function (r) { if (r.success && r.base64dataurl) img.src = r.base64dataurl; });
}
// an image's request waits for the one before (each reads the session: a burst at once can lose it under Mono), a failed one does not stop the next
function GetImage(name, px) {
    var key = name + '@' + px;
    return ImageCache[key] = ImageCache[key] || (ImageQueue = ImageQueue.catch(function () {}).then(function () { return GetJson('AjaxGetImageBase64Data', { sImageName: name, nPreferredPixels: px }); }));
}
// a grid's tree rows: the rows after this one with a deeper level hide or show
function OnToggleCollapseExpand(img) {
    var tr = img.closest('tr'), lvl = function (r) { var s = r.querySelector('[data-level]'); return s ? parseInt(s.getAttribute('data-level'), 10) || 0 : 0; };
    var l0 = lvl(tr), hide = !tr.classList.contains('collapsed');
    tr.classList.toggle('collapsed', hide);
    if (CollapseExpandImages) img.src = hide ? CollapseExpandImages.expandimage : CollapseExpandImages.collapseimage;
    for (var r = tr.nextElementSibling; r && lvl(r) > l0; r = r.nextElementSibling) r.style.display = hide ? 'none' : '';
}

// the property grid's custom editors (Views/PropertyEditors) load into their drop-down panel
// (the server-built HTML names jQuery's $(selector), [0] and .attr(name): these are all it uses)
if (!window.$) window.$ = function (sel) {
    var el = typeof sel === 'string' ? document.querySelector(sel) : sel, o = el ? [el] : [];
    o.attr = function (n) { return el ? el.getAttribute(n) : undefined; };
    o.is = function (q) { return q === ':checked' ? !!(el && el.checked) : !!(el && el.matches(q)); }; return o;
};
function CreatePropertyEditorPanel(target, PropertyType, PropertyId, PropertyValue, SelectedDataType, SelectedTable, SelectedRecordId, DisplayText) {
    target = target && target[0]; if (!target || !target.id) return;
    // sent as a JSON body: a value such as "<All users>" in a query is refused by request validation
    return fetch(AppRoot + 'Home/AjaxGetPropertyEditorPartialView', { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
        body: JSON.stringify({ PropertyType: PropertyType, PropertyId: PropertyId, PropertyValue: PropertyValue, SelectedDataType: SelectedDataType, SelectedTable: SelectedTable,
            SelectedRecordId: SelectedRecordId, DisplayText: DisplayText }) }).then(function (r) { return r.text(); }).then(function (h) { SetHtml(target, h); });
}
// an editor grid's row button (the one-pixel image the server sends): removes that row's item
function OnLoadPropertyEditorButton(img) {
    var k = img.getAttribute('data-rowkey'); if (!k || /TAG-FUNCTION:/.test(k)) return OnLoadPropertyEditorTagButton(img);
    var b = document.createElement('button'); b.type = 'button'; b.textContent = '\u00d7'; b.title = 'Remove';
    b.onclick = function () {
        var d = b.closest('.propertyeditor');
        GetJson('AjaxPropertyEditorDeleteItem', { ContentType: CurrentContentType, PropertyId: d.getAttribute('data-propertyid'), Value: '', DbTable: d.getAttribute('data-table'),
            RecordId: d.getAttribute('data-recordid'), DeleteItemId: img.getAttribute('data-rowkey'), ObjectType: '' }).then(function (r) {
            Status(r.Success ? 'Removed' : 'Not removed: ' + (r.Message || '')); if (r.Success) b.closest('tr').remove();
        });
    };
    img.parentNode.replaceChild(b, img);
}
// the tasks of the same project that may come before this one; a click links it (predecessor)
function LoadTaskLinkChoices(b, ProjectTaskId) {
    return GetJson('AjaxGetProjectTaskLinkMenuItems', { ProjectTaskId: ProjectTaskId, PredecessorSection: 'true' }).then(function (r) {
        var items = []; try { items = JSON.parse(r.ItemsText || '[]'); } catch (e) { }
        b.nextElementSibling.innerHTML = r.Success ? items.map(function (m) {
            return '<a href="#" class="tasklinkchoice" data-id="' + m.value + '" onclick="AddTaskLink(\'' + ProjectTaskId + '\', this.dataset.id); return false;">' + String(m.text).replace(/</g, '&lt;') + '</a>';
        }).join('<br>') : (r.Message || '');
    });
}

// a new record in the grid shown, opened in the property grid; a record that asks for a value first (a licence code) is made with it;
// a calendar's gives the day clicked (yyyy-mm-dd) as DateString and no table (the server answers with the record's)
function NewRecord(table, DateString) {
    var a = { ContentType: CurrentContentType, SelectedDataType: 'cysafen.BaseDataSet', SelectedTableId: table, FilterJsonString: JSON.stringify(CurrentFilter), DateString: DateString };
    return GetJson('AjaxCreateNewContentRecord', a).then(function (r) {
        if (r.bShowPromptDialogBox && r.sPromptText === 'User Rights') { Status(r.sPromptEditText); return; }
        if (r.bShowPromptDialogBox) { a.PromptValue = prompt(r.sPromptText, r.sPromptEditText); if (a.PromptValue === null) return; return GetJson('AjaxCreateNewContentRecordWithPromptValue', a); }
        return r;
    }).then(function (r) {
        if (!r) return; if (r.showMessageBox || r.success === false) Status(r.messageText || r.message || r.result); table = r.tablename || table;
        if (CurrentContentType === 'LICENSESGRID' && r.showMessageBox && !r.showErrorInMessageBox) return CheckLicenses();   // a licence code was added
        return LoadGrid().then(function () { var m = /"recordid":"([^"]+)"/.exec(JSON.stringify(r)); if (m) { SelectedRecord = { table: table, id: m[1] }; OpenRecord(table, m[1]); return CheckCanSaveRecord(table, m[1]); } });
    });
}
// a menu of the server's items (JSON of JSContextMenuItem) at the mouse; a submenu's title click hides or shows it
function ShowMenu(e, items, pick) {
    var menu = document.getElementById('contextmenu') || document.body.appendChild(Object.assign(document.createElement('div'), { id: 'contextmenu', className: 'contextmenu' }));
    menu.style.cssText = 'position:fixed;left:' + e.clientX + 'px;top:' + e.clientY + 'px;background:#fff;border:1px solid #888;padding:4px;z-index:10;max-height:80vh;overflow:auto';
    menu.innerHTML = '';
    (function add(list, ul) { (list || []).forEach(function (m) {
        if (m.text === '-') return;
        var li = document.createElement('div'); li.className = 'menuitem'; li.textContent = m.text; ul.appendChild(li);
        if (m.sub && m.sub.length) {
            var sub = document.createElement('div'); sub.style.marginLeft = '12px'; ul.appendChild(sub); add(m.sub, sub);
            li.onclick = function () { sub.style.display = sub.style.display === 'none' ? '' : 'none'; };
            return;
        }
        li.onclick = function () { menu.remove(); pick(m.MenuCmd); };
    }); })(items, menu);
}
function MenuItems(s) { try { return JSON.parse(s || '[]'); } catch (x) { return []; } }

// a grid row's context menu (right click): the record's menu commands, run in st's order (FormRecordsetDockContent.ProcessMenuCmd)
document.addEventListener('contextmenu', function (e) {
    var tr = e.target.closest ? e.target.closest('#content tr[data-id]') : null; if (!tr) return;
    e.preventDefault();
    var grid = tr.closest('table'), table = grid.getAttribute('data-dbtable') || '', id = tr.getAttribute('data-id');
    GetJson('AjaxGetObjectContextMenu', { ContentType: CurrentContentType, DataType: 'cysafen.BaseDataSet', TableName: table, RecordId: id, FilterJsonString: JSON.stringify(CurrentFilter) }).then(function (r) {
        ShowMenu(e, MenuItems(r.ContextMenu), function (cmd) { RunMenuCmd(cmd, table, id); });
    });
});
document.addEventListener('click', function (e) { var m = document.getElementById('contextmenu'); if (m && !m.contains(e.target)) m.remove(); });
// st's Form1 methods a command names (PerformMenuAction), done with what the page has: a Show...() opens its content type
// (Form1.DockLayoutSnapshotsAndScheduledJob.cs's map), a week moves the date filter as the filter tree's week arrows do (FilterWeek: grid_actions.js)
var MenuActionContent = { ShowApproveTimesheetsGridView: 'APPROVETIMESHEETS', ShowAssemblyLinesGridView: 'ASSYLINEGRID', ShowAttachmentsGridView: 'ATTACHMENTSGRID',
    ShowBillingRatesGridView: 'BILLINGRATESGRID', ShowCustomColumnsGridView: 'CUSTOMCOLUMNSGRID', ShowEmailAccountsGridView: 'EMAILACCOUNTSGRID', ShowEmailOutboxGridView: 'EMAILOUTBOXGRID',
    ShowEmailSentGridView: 'EMAILSENTGRID', ShowEmployeeSchedulesGridView: 'EMPLSCHEDULESGRID', ShowExpenseAccountsGridView: 'EXPENSEACCNTGRID', ShowExpenseTemplateGridView: 'EXPENSETEMPLATEGRID',
    ShowExpenseTripsGridView: 'EXPENSETRIPGRID', ShowExpenseTypesGridView: 'EXPENSETYPEGRID', ShowFileLibrary: 'FILELIBGRID', ShowLockDateRangesGridView: 'LOCKDATERANGESGRID',
    ShowMilestoneGridView: 'MILESTONEGRID', ShowOvertimeGridView: 'OVERTIMEGRID', ShowPayPeriodsGridView: 'PAYPERIODSGRID', ShowPortfoliosGridView: 'PORTFOLIOGRID',
    ShowProjectControlGridView: 'PROJECTCONTROLGRID', ShowProjectRevenueChartView: 'PROJECTREVENUECHART', ShowRoleGridView: 'ROLEGRID', ShowRoundingGridView: 'ROUNDINGGRID',
    ShowScheduledExports: 'SCHEDULEDEXPORTSGRID', ShowScheduledImports: 'SCHEDULEDIMPORTSGRID', ShowScheduledReports: 'SCHEDULEDREPORTSGRID', ShowScheduledScripts: 'SCHEDULEDSCRIPTSGRID',
    ShowScriptGridView: 'SCRIPTGRID', ShowTimeOffPoliciesGridView: 'TIMEOFFPOLICYGRID', ShowUsersGridView: 'USERSGRID' };
var MenuActionWeeks = { GoTimesheetPreviousWeek: -1000, GoTimesheetNextWeek: 1000, GoTimesheetThisWeek: 0 };
function RunMenuCmd(cmd, table, id) {
    if (cmd && cmd.CreateNewObjectType) return NewRecordOfType(cmd);   // "New <type>": grid_actions.js
    var a = cmd && cmd.PerformMenuAction, p = (cmd && cmd.PerformMenuActionParameters) || [], w = cmd && cmd.NewWindowInfo, f = {};
    if (MenuActionContent[a]) return LoadContent(MenuActionContent[a]);
    if (a in MenuActionWeeks) return FilterWeek(MenuActionWeeks[a]);
    if (a === 'SubmitTimesheetForApproval') return SubmitTimesheet();
    if (a === 'OpenProjectsFavoritesDialog') return LoadFavorites('Projects');
    // a pay period's dates: the Date range filter is its text (OnFilterByDateRange), the tree's boxes showing it
    if (a === 'OnFilterByDateRange') { CurrentFilter['Date range'] = [p[0] || cmd.text]; CheckFilterBoxes(); return LoadGrid(); }
    // a record's AI chat: the record selected, then the chat window ("Chat about the selected record" chats on it)
    if (a === 'OpenAiModelChatFromRecordset') { SelectedRecord = { table: p[1], id: p[2] }; return IfUserHasRight('UR_AI_ACCESS', ShowAiChat); }
    // a record's property editor (TriggerPropertyGridEditor): the record in the property panel, then the property's editor opened as
    // its click opens it, or (a text box: the Tasks outline, whose editor in st is the multiline dialog) in the multiline dialog
    if (a === 'TriggerPropertyGridEditor') { SelectedRecord = { table: p[1], id: p[2] };
        return LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'cysafen.BaseDataSet', ContentType: CurrentContentType, SelectedDataType: 'cysafen.BaseDataSet',
            SelectedTable: p[1], SelectedRecordId: p[2], FilterJsonString: JSON.stringify(CurrentFilter) }).then(function () {
            var e = document.querySelector('#propertypanel .propertycontainer[data-propertyid="' + p[4] + '"]');
            return e && e.onclick ? e.click() : OpenRecordsetMultilineModalDialog(p[2], p[1], p[4], p[3]);
        });
    }
    if (a) return Promise.resolve(Status('"' + cmd.text + '" has no screen on this page (' + a + ')'));
    // a new window: its content type with its filter (each value as the page's filter keeps it, in a list)
    if (w) { for (var k in w.DisplayOptionsFilterDictionary) f[k] = [w.DisplayOptionsFilterDictionary[k]]; return LoadContent(w.sContentType, f); }
    if (cmd && cmd.Prompt && !AskPrompt(cmd.Prompt)) return Promise.resolve();
    return fetch(AppRoot + 'Home/AjaxExecuteMenuCmd', { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
        body: JSON.stringify({ JSMenuCmd: cmd, SelectedDbTableCsvIds: table, SelectedDbRecordCsvIds: id }) }).then(function (r) { return r.json(); }).then(function (r) {
        Status(r.success ? (r.message || 'Done') : 'Failed: ' + (r.message || '')); return LoadGrid();
    });
}
// a server Prompt asked as st's Globals.OpenPrompt asks it: a value (typed into sValue), a message, or a question
// (a double-verified one then asks for its answer typed, as PromptDoubleVerifyDelete); false where it is not agreed to
function AskPrompt(p) {
    var q = (p.sTitle ? p.sTitle + '\n\n' : '') + (p.sPrompt || '');
    if (p.bCollectValue) { var v = prompt(q, p.sValue || ''); if (v === null) return false; p.sValue = v; return p.bValueEntered = true; }
    if (p.MbButtons === 0 || p.bCancelOperation) { alert(q); return !p.bCancelOperation; }
    if (!confirm(q)) return false;
    if (!p.bDoubleVerifyWithAnswer || !p.sDoubleVerifyAnswer) return true;
    var s = prompt((p.sTitle ? p.sTitle + '\n\n' : '') + 'Enter YES to proceed', '');
    if (s === p.sDoubleVerifyAnswer) return true;
    alert(s === null ? 'Operation canceled!' : "Value incorrect\n\n'" + s + "' is not equal to '" + p.sDoubleVerifyAnswer + "'\n\nOperation canceled!");
    return false;
}
// the timesheet shown, submitted for approval once its question is agreed to
function SubmitTimesheet() {
    var a = { FilterJsonString: JSON.stringify(CurrentFilter), SettingsJsonString: '' };
    return GetJson('AjaxSetupSubmitTimesheet', a).then(function (r) {
        if (!r.success) { Status('Not submitted: ' + (r.message || '')); return; }
        if (!confirm(r.title + '\n\n' + r.message)) { Status('Not submitted'); return; }
        return GetJson('AjaxFinishSubmitTimesheet', a).then(function (f) { Status(f.message || ''); window.LastSubmit = f.message; });
    });
}
// the report shown: saved under a new name, renamed, deleted, or its .rpx file downloaded
function ReportCmd(b, cmd) {
    var p = b.closest('.reportview').getAttribute('data-pathname'), name = document.getElementById('reportname').value;
    var done = function (s, next) { Show('reportstatus', s); window.LastReportCmd = s; return ShowReports().then(function () { if (next) return RunReport(next); }); };
    if (cmd === 'save') return GetJson('AjaxSaveReport', { Pathname: p, NewTitle: name, SaveAs: 'true' }).then(function (r) { return r.success ? done('Saved: ' + r.Pathname, r.Pathname) : Show('reportstatus', r.Msg); });
    if (cmd === 'rename') return GetJson('AjaxRenameReport', { Pathname: p, NewTitle: name, GetPrompt: 'false' }).then(function (r) { return r.success ? done('Renamed to ' + name, r.new_pathname || p) : Show('reportstatus', r.error); });
    if (cmd === 'delete') return GetJson('AjaxDeleteReport', { Pathname: p }).then(function (r) { return r.success ? done('Deleted') : Show('reportstatus', r.error); });
    return GetJson('AjaxGetReportRpxFile', { Pathname: p }).then(function (r) {
        if (!r.file_data) { Show('reportstatus', r.error || 'No file'); return; }
        var a = document.createElement('a'); a.href = 'data:application/octet-stream;base64,' + r.file_data; a.download = String(r.title || 'report.rpx').split(/[\\/]/).pop();
        document.body.appendChild(a); a.click(); a.remove(); Show('reportstatus', 'Downloaded ' + a.download + ' (' + Math.round(r.file_data.length * 3 / 4) + ' bytes)'); window.LastReportCmd = 'rpx';
    });
}
