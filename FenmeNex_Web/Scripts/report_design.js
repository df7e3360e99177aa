// Report design on the Reports screen (Views/Home/ReportPartialView.cshtml): the handlers rptdata names on each report
// object (click, double-click, right-click, drag), the design view with its tools (fields, variables, specials, group
// sections) and drops onto it. Each change is made in the session's report, then the report runs again; Save as keeps it.
var ReportDesignMode = false, ReportDrag = null;
function ReportPathname(el) { return el.closest('.reportview').getAttribute('data-pathname'); }

// the design view (the report's sections and objects at their design positions) instead of the preview
function ToggleReportDesign() { ReportDesignMode = !ReportDesignMode; return ShowReportDesignMode(); }
function ShowReportDesignMode() {
    var v = document.querySelector('#content .reportview'), t = document.getElementById('reportdesigntools'); if (!v) return;
    v.querySelector('.reportpreview').style.display = ReportDesignMode ? 'none' : '';
    var des = v.querySelector('.reportdesign'); des.style.display = t.style.display = ReportDesignMode ? '' : 'none';
    // its objects are placed absolutely: the view is as tall as they reach and an inch more, so a drop below them lands in it
    des.style.height = ReportDesignMode ? Math.max.apply(null, Array.prototype.map.call(des.querySelectorAll('[data-guid]'), function (o) { return o.getBoundingClientRect().bottom; }).concat([0])) - des.getBoundingClientRect().top + 96 + 'px' : '';
    if (!ReportDesignMode || t.innerHTML) return Promise.resolve();
    var kinds = { Fields: 'Fields', Variables: 'Variables', Specials: 'Specials', Sections: 'Group sections' };
    return Promise.all(Object.keys(kinds).map(function (k) {
        return GetJson('AjaxGetReportDesignToolsHtml', { Pathname: v.getAttribute('data-pathname'), ToolType: k, OnClickFunction: 'OnClickReportDesignTool',
            OnDragStartFunction: 'OnDragStartReportDesignTool' }).then(function (r) { return '<div><b>' + kinds[k] + '</b></div>' + (r.success ? r.html : r.error); });
    })).then(function (h) { t.innerHTML = h.join(''); });
}
function OnClickReportDesignTool(el) { Status(el.textContent + ': drag it onto the report'); }
function OnDragStartReportDesignTool(e) {
    var el = e.currentTarget; e.dataTransfer.setData('text/plain', el.textContent);
    ReportDrag = { tool: el.getAttribute('data-systemtype'), value: el.getAttribute('data-value') };
}

// a click selects the object (a handle at its corner resizes it) and shows its properties
function OnClickReportObject(el) {
    Array.prototype.forEach.call(document.querySelectorAll('#content .reportselected'), function (o) {
        o.classList.remove('reportselected'); o.style.outline = o.style.zIndex = ''; var h = o.querySelector('.reportresize'); if (h) h.remove();
    });
    el.classList.add('reportselected'); el.style.outline = '2px solid #36c'; el.style.zIndex = 1;   // on top, its handle too
    if (el.getAttribute('data-draghandles') > 0) el.insertAdjacentHTML('beforeend', '<div class="reportresize" draggable="true" ondragstart="OnDragStartResizeReportObject(event)"'
        + ' title="Drag to resize" style="position:absolute;right:0;bottom:0;width:8px;height:8px;background:#36c;cursor:se-resize"></div>');
    return LoadInto('propertypanel', 'AjaxGetPropertyGridPartialView', { PropertyType: 'rptdata.RptObject', ContentType: CurrentContentType, SelectedDataType: 'rptdata.RptObject',
        SelectedTable: ReportPathname(el), SelectedRecordId: el.getAttribute('data-guid'), FilterJsonString: JSON.stringify(CurrentFilter) });
}
// a double click opens the properties (as st.exe's report view does): the first one takes the keyboard
function OnDoubleClickReportObject(el) {
    return OnClickReportObject(el).then(function () { var i = document.querySelector('#propertypanel input[type=text]'); if (i) i.focus(); });
}
// a right click: the object's menu (its commands carry TargetReportPath / TargetReportObjectId), each run by RunMenuCmd
function OnRightClickReportObject(el) {
    var e = window.event; if (e) { e.preventDefault(); e.stopPropagation(); }
    OnClickReportObject(el);
    return GetJson('AjaxGetObjectContextMenu', { ContentType: 'REPORTVIEW', DataType: 'rptdata.RptObject', TableName: ReportPathname(el), RecordId: el.getAttribute('data-guid'),
        FilterJsonString: JSON.stringify(CurrentFilter) }).then(function (r) {
        ShowMenu(e || { clientX: 0, clientY: 0 }, MenuItems(r.ContextMenu), function (cmd) { return cmd.text === cmd.PropertiesCmdName ? OnDoubleClickReportObject(el) : RunMenuCmd(cmd, '', ''); });
    });
}

// dragging an object moves it, its corner handle resizes it, a tool dropped on the design view inserts an object there
function OnDragStartMoveReportObject(e) {
    var el = e.currentTarget; e.dataTransfer.setData('text/plain', el.getAttribute('data-guid'));
    ReportDrag = { guid: el.getAttribute('data-guid'), x: e.clientX, y: e.clientY };
}
function OnDragStartResizeReportObject(e) {
    e.stopPropagation(); e.dataTransfer.setData('text/plain', 'resize');
    ReportDrag = { guid: e.currentTarget.parentNode.getAttribute('data-guid'), x: e.clientX, y: e.clientY, resize: true };
}
document.addEventListener('dragover', function (e) { if (ReportDrag && e.target.closest && e.target.closest('#content .reportview')) e.preventDefault(); });
document.addEventListener('drop', function (e) {
    var v = ReportDrag && e.target.closest ? e.target.closest('#content .reportview') : null, d = ReportDrag; ReportDrag = null;
    if (!v) return;
    e.preventDefault();
    var a = { ContentType: 'rptdata.RptObject', TableName: v.getAttribute('data-pathname'), FilterJsonString: JSON.stringify(CurrentFilter) }, action;
    var dx = ((e.clientX - d.x) / 96).toFixed(3), dy = ((e.clientY - d.y) / 96).toFixed(3);   // CSS inches
    if (d.tool) {
        // design positions start at the page margins: the first section's label sits at the top margin, 2in left of the left one
        var des = v.querySelector('.reportdesign'), r = des.getBoundingClientRect(), first = des.querySelector('[data-guid]');
        if (!first || des.style.display === 'none') return;
        action = 'AjaxInsertNewContentRecordByValue'; a.RecordSystemType = d.tool; a.RecordValue = d.value;
        a.XPosInches = ((e.clientX - r.left) / 96 - parseFloat(first.style.left) - 2).toFixed(3);
        a.YPosInches = ((e.clientY - r.top) / 96 - parseFloat(first.style.top)).toFixed(3);
    }
    else if (d.resize) { action = 'AjaxResizeRecordPosition'; a.RecordId = d.guid; a.AddXPosInches = a.AddYPosInches = 0; a.AddWidthInches = dx; a.AddHeightInches = dy; }
    else { action = 'AjaxMoveRecordPosition'; a.RecordId = d.guid; a.AddXPosInches = dx; a.AddYPosInches = dy; }
    // a tool's value may hold '<' (the specials): sent as a JSON body, which request validation does not look at
    var send = d.tool ? fetch(AppRoot + 'Home/' + action, { method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
        body: JSON.stringify(a) }).then(function (r) { return r.json(); }) : GetJson(action, a);
    return send.then(function (r) { Status(r.success ? 'Changed' : 'Not changed: ' + r.error); return LoadGrid(); })
        .catch(function (x) { Status('Not changed: ' + x); });
});
