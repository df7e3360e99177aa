// The property grid's client settings (view settings kept in the page, barcode defaults in cookies), its multiline
// dialog, and the property editors' actions (Views/PropertyEditors): bill of materials, locations, billing date
// ranges, attachments, images, list items; the Import/Export menus. Loaded after home_index.js.

// ---- client-side settings
var CurrentSettings = '';   // the view settings of the content shown (AjaxGetSettingsJsonString), sent with each load of it
function ShowViewSettings() {
    return LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'VIEWSETTINGS', ContentType: CurrentContentType, SelectedDataType: CurrentContentType,
        SelectedTable: 'SETTINGS', SelectedRecordId: 'SETTINGS', PropertyValuesJsonString: CurrentSettings, FilterJsonString: JSON.stringify(CurrentFilter) });
}
function SetClientPropertyValue(el, PropertyType, PropertyName, SelectedDataType, SelectedTable, SelectedRecordId) {
    var v = el.type === 'checkbox' ? (el.checked ? 'true' : 'false') : el.value;
    if (el.oldvalue !== undefined && el.oldvalue === v && el.type !== 'checkbox') return;
    el.oldvalue = v;
    return GetJson('AjaxGetSettingsJsonString', { ContentType: SelectedDataType, CurrentSettingsJsonString: CurrentSettings, SettingsText: PropertyName, SettingsValue: v, SettingsType: PropertyName }).then(function (r) {
        if (!r.success || !r.status) { Status('Not set: ' + (r.retryError || r.error || '')); return; }
        CurrentSettings = r.SettingsJsonString; Status('Set');
        if (CurrentContentType === SelectedDataType) return LoadGrid();
    });
}
function SetClientPropertyValueOnEnterKey(el, PropertyType, PropertyName, SelectedDataType, SelectedTable, SelectedRecordId) {
    var e = window.event;
    if (e && e.key === 'Enter') { e.preventDefault(); SetClientPropertyValue(el, PropertyType, PropertyName, SelectedDataType, SelectedTable, SelectedRecordId); }
}
// barcode defaults: one cookie each (ST-BarcodeDefaults-<column>), sent to the session for the scans (AjaxSetBarcodeDefaults)
function ShowBarcodeDefaults() {
    return SendBarcodeDefaults().then(function () {
        return LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'BarcodeDefaults', ContentType: CurrentContentType, SelectedDataType: 'BarcodeDefaults',
            SelectedTable: 'NOTABLE', SelectedRecordId: 'SETTINGS', FilterJsonString: '{}' });
    });
}
function GetCookie(name) {
    var m = document.cookie.match(new RegExp('(?:^|; )' + name.replace(/[.*+?^${}()|[\]\\]/g, '\\$&') + '=([^;]*)'));
    return m ? decodeURIComponent(m[1]) : null;
}
function SetCookiePropertyValue(el, PropertyName, CookieName, SelectedDataType, TableName, RecordId) {
    var v = el.type === 'checkbox' ? (el.checked ? 'true' : 'false') : el.value;
    if (el.oldvalue !== undefined && el.oldvalue === v && el.type !== 'checkbox') return;
    el.oldvalue = v;
    document.cookie = CookieName + '=' + encodeURIComponent(v) + '; path=/; max-age=31536000';
    return SendBarcodeDefaults().then(function (r) { Status(r.Success ? 'Set' : 'Not set: ' + r.Error); });
}
function SetCookiePropertyValueOnEnterKey(el, PropertyName, CookieName, SelectedDataType, TableName, RecordId) {
    var e = window.event;
    if (e && e.key === 'Enter') { e.preventDefault(); SetCookiePropertyValue(el, PropertyName, CookieName, SelectedDataType, TableName, RecordId); }
}
function SetPropertyValueFromCookie(target, CookieName) {
    var el = target && target[0], v = GetCookie(CookieName);
    if (!el || v === null) return;
    if (el.type === 'checkbox') el.checked = v === 'true'; else el.value = v;
    el.oldvalue = v;
}
var BarcodeDefaultColumns = { sDefaultUserId: 'User', sDefaultProjectId: 'Project', sDefaultTaskId: 'ProjectTask', sDefaultTaskName: 'ProjectTaskName', sDefaultCategoryId: 'Category',
    sDefaultText1: 'Text1', sDefaultText2: 'Text2', sDefaultText3: 'Text3', sDefaultLocation: 'Location', sDefaultDevice: 'Device' };
function SendBarcodeDefaults() {
    var a = {}; for (var k in BarcodeDefaultColumns) a[k] = GetCookie('ST-BarcodeDefaults-' + BarcodeDefaultColumns[k] + '_Property') || '';
    return GetJson('AjaxSetBarcodeDefaults', a);
}

// ---- a multiline property: its text in a dialog, saved on Save
function OpenRecordsetMultilineModalDialog(RecordId, TableName, PropertyId, PropertyName) {
    return GetJson('AjaxGetContentPropertyValue', { ContentType: CurrentContentType, TableName: TableName, RecordId: RecordId, DbColumn: PropertyId }).then(function (r) {
        if (!r.Success) { Status('Cannot read: ' + (r.ErrMsg || '')); return; }
        var d = document.getElementById('multilinedialog') || document.body.appendChild(Object.assign(document.createElement('div'), { id: 'multilinedialog', className: 'dialog' }));
        d.style.cssText = 'position:fixed;left:20%;top:15%;width:60%;background:#fff;border:1px solid #888;padding:8px;z-index:20';
        d.innerHTML = '<div><b></b></div><textarea id="multilinetext" rows="16" style="width:100%"></textarea><br><button type="button" id="multilinesave">Save</button> <button type="button" onclick="this.parentNode.remove()">Cancel</button>';
        d.querySelector('b').textContent = PropertyName;
        document.getElementById('multilinetext').value = r.PropertyValue || '';
        document.getElementById('multilinesave').onclick = function () {
            Post('AjaxSetContentPropertyValue', { NewValue: document.getElementById('multilinetext').value, PropertyName: PropertyName, PropertyId: PropertyId, ContentType: CurrentContentType,
                TableName: TableName, RecordId: RecordId, FilterJsonString: JSON.stringify(CurrentFilter) }).then(function (s) {
                Status(s.Success ? 'Saved' : 'Not saved: ' + (s.ErrMsg || ''));
                if (s.Success) { d.remove(); OpenRecord(TableName, RecordId); }
            });
        };
    });
}

// ---- editor grid buttons: a cell "TAG-FUNCTION:call(...)~TAG-IMAGE:name" becomes a button running the call (EditorButton: the one clicked)
var EditorButton = null;
function OnLoadPropertyEditorTagButton(img) {
    if (!img.getAttribute('data-rowkey')) return img.remove();   // an empty cell (the add row's)
    var tags = {}; img.getAttribute('data-rowkey').split('~').forEach(function (t) { var i = t.indexOf(':'); tags[t.substr(0, i)] = t.substr(i + 1); });
    var b = document.createElement('button'); b.type = 'button'; b.className = 'editorbutton';
    b.textContent = (tags['TAG-IMAGE'] || '').replace(/^.*\.enabled\.|@.*$/g, '').replace(/^button-/, '');
    if (tags['TAG-ID']) b.id = tags['TAG-ID'];
    b.onclick = function () { EditorButton = b; return new Function(tags['TAG-FUNCTION']).call(b); };
    img.parentNode.replaceChild(b, img);
}
// the editor an element is in, loaded again (its panel's hidden image runs CreatePropertyEditorPanel)
function ReloadEditor(el) {
    var d = el && el.closest('.propertyeditor'), img = d && d.parentNode.parentNode.querySelector('img[id^="CreateCustomPanelImg-"]');
    if (img && img.onload) img.onload();
}
// the action's answer: its message in the status line, the editor reloaded when it worked
function EditorDone(el, what) {
    return function (r) {
        var ok = r.result === undefined ? r.Success : r.result, msg = r.message || r.Message || '';
        Status(ok ? what + (msg && msg !== 'Success' ? ': ' + msg : '') : 'Not ' + what.toLowerCase() + ': ' + msg);
        if (ok) ReloadEditor(el);
        return r;
    };
}
// an item clicked in an editor: a report style is chosen for the object; another item (a BOM's part) opens in the property grid
function OnPropertyEditorItemClicked(ItemId, PropertyId, ItemType, TableName, RecordId, ClickedId) {
    var el = (ItemId && document.getElementById(ItemId)) || (window.event && window.event.target);
    if (/RptStyle$/.test(ItemType) && el && el.closest('.propertyeditor')) return EditorSave(el, ClickedId);
    return OpenRecord(TableName, ClickedId);
}

// ---- inventory bill of materials
function OnAddInventoryBomItemByPopupList(b, DbTable, RecordId) {
    return GetJson('AjaxGetRecordItemsContentMenu', { ContentType: 'INVENTORYGRID', TableName: DbTable, RecordId: RecordId, PerformMenuAction: 'AddInventoryBomItem' }).then(function (r) {
        if (!r.result) { Status(r.message || ''); return; }
        var items = []; try { items = JSON.parse(r.HtmlString || '[]'); } catch (e) { }
        var list = b.parentNode.querySelector('.bomchoices') || b.parentNode.appendChild(Object.assign(document.createElement('div'), { className: 'bomchoices' }));
        list.innerHTML = '';
        items.filter(function (m) { return m.value && m.value !== RecordId; }).forEach(function (m) {
            var a = document.createElement('a'); a.href = '#'; a.className = 'bomchoice'; a.setAttribute('data-id', m.value); a.textContent = m.text || m.value;
            a.onclick = function () { AddInventoryBomItem(a, m.text || '', m.value, RecordId); return false; };
            list.appendChild(a); list.appendChild(document.createElement('br'));
        });
    });
}
function AddInventoryBomItem(el, Name, Id, BomId) {
    return GetJson('AjaxAddInventoryItemToBom', { ToAddInventoryName: Name, ToAddInventoryId: Id, AddToInventoryBomId: BomId }).then(EditorDone(el, 'Added'));
}
function OnRemoveInventoryBomItem(DbTable, BomId, BomItemId, ItemId, Name) {
    return GetJson('AjaxRemoveInventoryItemFromBom', { ToRemoveInventoryName: Name, ToRemoveInventoryId: ItemId, RemoveFromInventoryBomId: BomId }).then(EditorDone(EditorButton, 'Removed'));
}
function OnMoveInventoryBomItem(DbTable, BomId, BomItemId, ItemId, Name, MoveUp) {
    return GetJson('AjaxMoveInventoryBomItem', { ToMoveInventoryName: Name, ToMoveInventoryId: ItemId, MoveWithinInventoryBomId: BomId, MoveUp: MoveUp }).then(EditorDone(EditorButton, 'Moved'));
}
function OnChangeInventoryBomItemQty(el) {
    return GetJson('AjaxChangeInventoryBomItemQty', { ToChangeInventoryName: el.getAttribute('data-invname'), ToChangeInventoryId: el.getAttribute('data-invitemid'),
        ChangeInventoryBomId: el.getAttribute('data-invid'), NewValue: el.value }).then(EditorDone(el, 'Changed'));
}

// ---- inventory locations
function OnAddInventoryLocation(DbTable, RecordId) {
    var b = EditorButton, name = prompt('New location'); if (!name) return;
    return GetJson('AjaxAddInventoryLocation', { DbTable: DbTable, RecordId: RecordId, Location: name }).then(EditorDone(b, 'Added'));
}
function OnDeleteInventoryLocation(DbTable, RecordId, Location) {
    return GetJson('AjaxDeleteInventoryLocation', { DbTable: DbTable, RecordId: RecordId, Location: Location }).then(EditorDone(EditorButton, 'Deleted'));
}
function OnChangeInventoryLocation(el) {
    return GetJson('AjaxUpdateInventoryLocation', { RecordId: el.getAttribute('data-guid'), ColumnKey: el.getAttribute('data-column'), OldValue: el.defaultValue, NewValue: el.value }).then(EditorDone(el, 'Changed'));
}

// ---- billing date ranges ("MM/dd/yyyy - MM/dd/yyyy")
function OnAddBillingDateRange(DbTable, RecordId) {
    var b = EditorButton, range = prompt('New date range (start - end)'); if (!range) return;
    return GetJson('AjaxAddBillingDateRange', { DbTable: DbTable, RecordId: RecordId, DateRange: range }).then(EditorDone(b, 'Added'));
}
function OnEditBillingDateRange(DbTable, RecordId, DateRange) {
    var b = EditorButton, range = prompt('Date range (start - end)', DateRange); if (!range || range === DateRange) return;
    return GetJson('AjaxUpdateBillingDateRange', { RecordId: RecordId, ColumnKey: 'Date Range', OldValue: DateRange, NewValue: range }).then(EditorDone(b, 'Changed'));
}
function OnDeleteBillingDateRange(DbTable, RecordId, DateRange) {
    return GetJson('AjaxDeleteBillingDateRange', { DbTable: DbTable, RecordId: RecordId, DateRange: DateRange }).then(EditorDone(EditorButton, 'Deleted'));
}

// ---- attachments and images: a file posted with its record (dbtable, recordid)
function PostFile(action, file, args) {
    var fd = new FormData(); fd.append('file', file || new Blob([]), file ? file.name : 'empty');
    for (var k in args) fd.append(k, args[k]);
    return fetch(AppRoot + 'Home/' + action, { method: 'POST', credentials: 'same-origin', body: fd }).then(function (r) { return r.json(); });
}
function OnAddRecordsetFileAttachment(DbTable, RecordId) {
    var b = EditorButton, inp = document.createElement('input'); inp.type = 'file';
    inp.onchange = function () { PostFile('AjaxUploadAttachmentFile', inp.files[0], { dbtable: DbTable, recordid: RecordId }).then(EditorDone(b, 'Attached')); };
    inp.click();
}
function OnDeleteRecordsetAttachment(DbTable, RecordId, Attachment) {
    return GetJson('AjaxDeleteAttachment', { DbTable: DbTable, RecordId: RecordId, Attachment: Attachment }).then(EditorDone(EditorButton, 'Deleted'));
}
function OnViewRecordsetAttachment(DbTable, RecordId, Attachment) {
    var d = EditorButton.closest('.propertyeditor');
    return GetJson('AjaxGetAttachmentImage', { Attachment: Attachment }).then(function (r) {
        if (!r.result) { Status(r.message || ''); return; }
        var img = d.querySelector('img.attachmentimage') || d.appendChild(Object.assign(document.createElement('img'), { className: 'attachmentimage' }));
        img.src = r.UrlString; img.alt = img.title = r.FileName; img.style.maxWidth = '100%';
    });
}
function OnDownloadRecordsetAttachment(DbTable, RecordId, Attachment) {
    return GetJson('AjaxGetAttachmentImage', { Attachment: Attachment }).then(function (r) {
        if (!r.result) { Status(r.message || ''); return; }
        var a = document.createElement('a'); a.href = r.UrlString; a.download = r.FileName; document.body.appendChild(a); a.click(); a.remove();
    });
}
// the image editor: uploaded onto its object, or deleted
function UploadEditorImageFile(inp) {
    var d = inp.closest('.propertyeditor');
    return PostFile('AjaxUploadImageFile', inp.files[0], { ContentType: d.getAttribute('data-datatype'), ValueString: d.getAttribute('data-propertyid'),
        dbtable: decodeURIComponent(d.getAttribute('data-table').replace(/\+/g, ' ')), recordid: d.getAttribute('data-recordid') }).then(EditorDone(inp, 'Uploaded'));
}
function DeleteEditorImage(b) {
    var d = b.closest('.propertyeditor');
    return GetJson('AjaxDeleteContentImage', { ContentType: d.getAttribute('data-datatype'), ValueString: d.getAttribute('data-propertyid'), DbTable: decodeURIComponent(d.getAttribute('data-table').replace(/\+/g, ' ')),
        RecordId: d.getAttribute('data-recordid') }).then(EditorDone(b, 'Deleted'));
}
// the images the page uses most, fetched once after login, one request after another (GetImage queues them); the grids' tree rows show the collapse/expand images
var CollapseExpandImages = null;
function LoadImageCache() {
    return GetJson('AjaxGetCollapseExpandImages', {}).then(function (r) { if (r.success) CollapseExpandImages = r; }).catch(function () {}).then(function () { return GetJson('AjaxGetImageCacheList', {}); }).then(function (r) {
        (r.imagecache || []).forEach(function (i) { GetImage(i.ImageName, i.ImageSize); });
    });
}

// ---- list editors (Check list, User assign): a new item
function PropertyEditorAddItem(b) {
    var d = b.closest('.propertyeditor'), inp = d.querySelector('.newitem');
    return GetJson('AjaxPropertyEditorAddItem', { ContentType: CurrentContentType, PropertyId: d.getAttribute('data-propertyid'), Value: inp.value, DbTable: d.getAttribute('data-table'),
        RecordId: d.getAttribute('data-recordid'), ObjectType: d.getAttribute('data-datatype') }).then(EditorDone(b, 'Added'));
}

// ---- the Import/Export panel's menus: the items AjaxBuildImportMenuItems / AjaxBuildExportMenuItems give, each as the key ImportFile
// or the type ExportContent takes (an item this page has no import or export for keeps its function's name, and the action answers it)
var ImportKeys = { OnImportProjectTasks: 'cysafen.ProjectTaskSet', OnImportTimelogs: 'cysafen.TaskSet', OnImportExpenses: 'cysafen.ExpenseSet', OnImportUsers: 'cysafen.UserSet',
    OnImportClients: 'cysafen.ClientSet', OnImportProjects: 'cysafen.ProjectSet', OnImportInventory: 'cysafen.InventorySet', OnImportMsProjectXml: 'xml-project', OnImportMsProjectMpp: 'mpp' };
var ExportTypes = { OnExportExcelXlsx: 'xlsx', OnExportExcelCsv: 'csv', OnExportWordDocx: 'docx', OnExportTextTxt: 'txt', OnExportBrowserHtml: 'html', OnExportQuickBooksTimer: 'iif',
    OnExportMsProjectXML: 'xml', OnExportMsProjectMPP: 'mpp' };
function FillImportExportMenus(key) {
    function fill(id, action, map) {
        return GetJson(action, {}).then(function (r) {
            var s = document.getElementById(id); if (!s || !r.Success) return;
            s.innerHTML = '';
            (r.Options || []).filter(function (o) { return o.Text !== '-'; }).forEach(function (o) { var fn = o.OnClickFunction.replace(/\(.*$/, ''); s.add(new Option(o.Text, map[fn] || fn)); });
        });
    }
    return Promise.all([fill('importkey', 'AjaxBuildImportMenuItems', ImportKeys), fill('exporttype', 'AjaxBuildExportMenuItems', ExportTypes)]).then(function () {
        if (key) document.getElementById('importkey').value = key;
    });
}
