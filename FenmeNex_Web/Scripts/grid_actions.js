// The record screen's grid actions (Views/Home/Index.cshtml loads it after home_index.js): column headers (click sorts,
// right-click: insert / hide columns, the Gantt scale), the Gantt column's bars, the filter tree's menu and week arrows,
// the folder editor's menu, Delete of the selected rows, and a reload when another user changed the table.
var GridLayout = {};   // the columns (LayoutString) of each content type shown, as the header actions give them back

// ---- column headers
function HeaderInfo(th) {
    var grid = th.closest('table'), idx = Array.prototype.indexOf.call(th.parentNode.children, th), key = th.getAttribute('data-key');
    var cell = grid.querySelector('tbody td[data-key="' + key + '"] [data-dbcolumn]');
    return { grid: grid, index: idx, key: key, db: cell ? cell.getAttribute('data-dbcolumn') : key };
}
function SetLayout(action, args) {
    return GetJson(action, args).then(function (r) {
        if (!r.success) { Status(r.message); return; }
        if (r.LayoutString !== undefined) GridLayout[CurrentContentType] = r.LayoutString;
        return LoadGrid();
    });
}
// a header's click sorts by its column (again: the other way)
document.addEventListener('click', function (e) {
    var th = e.target.closest ? e.target.closest('#content table.ig-grid th[data-key]') : null;
    if (!th || th.getAttribute('data-key') === 'FILLERCOLUMN' || e.target.closest('button')) return;
    var h = HeaderInfo(th);
    SetLayout('AjaxSortGridColumn', { ContentType: CurrentContentType, LayoutString: GridLayout[CurrentContentType] || '', SortGridDbColumn: h.db, SortGridColumnIndex: h.index });
});
// a header's right-click: its menu (insert / hide column, default columns, the Gantt column's interval and start)
document.addEventListener('contextmenu', function (e) {
    var th = e.target.closest ? e.target.closest('#content table.ig-grid th[data-key]') : null; if (!th) return;
    e.preventDefault();
    var h = HeaderInfo(th), sel = window.SelectedRecord || {};
    GetJson('AjaxGetColumnHeaderContextMenu', { ContentType: h.grid.getAttribute('data-gridcontenttype') || CurrentContentType, TableName: h.grid.getAttribute('data-dbtable') || '',
        DbColumn: h.key, ColumnIndex: h.index, SelectedDataType: 'cysafen.BaseDataSet', SelectedTableId: sel.table || '', SelectedRecordId: sel.id || '' }).then(function (r) {
        if (!r.Success) { Status(r.ErrMsg); return; }
        ShowMenu(e, MenuItems(r.ContextMenu), function (cmd) { HeaderMenuCmd(cmd, h.grid); });
    });
});
var GanttIntervals = { OnGanttScaleDays: 'DAYS', OnGanttScaleWeeks: 'WEEKS', OnGanttScaleMonths: 'MONTHS', OnGanttScaleQuarters: 'QTRS', OnGanttScaleYears: 'YEARS' };
var GanttStarts = { OnGanttScrollEarliest: 'EARLIEST', OnGanttScrollToday: 'TODAY', OnGanttScrollLastWeek: 'LASTWEEK', OnGanttScrollThisWeek: 'THISWEEK',
    OnGanttScrollNextWeek: 'NEXTWEEK', OnGanttScrollLastMonth: 'LASTMONTH', OnGanttScrollThisMonth: 'THISMONTH', OnGanttScrollNextMonth: 'NEXTMONTH' };
function HeaderMenuCmd(cmd, grid) {
    var a = cmd.PerformMenuAction, p = cmd.PerformMenuActionParameters || [], ct = CurrentContentType, lay = GridLayout[ct] || '', sel = window.SelectedRecord || {};
    if (a === 'HideGridColumn') return SetLayout('AjaxHideGridColumn', { ContentType: ct, LayoutString: lay, HideGridDbColumn: p[3], HideGridColumnIndex: p[1] });
    if (a === 'InsertGridColumn') return SetLayout('AjaxInsertGridColumn', { ContentType: ct, LayoutString: lay, InsertGridDbColumn: p[3], InsertAtColumnIndex: p[1] });
    if (a === 'DefaultGridColumns') { GridLayout[ct] = ''; return LoadGrid(); }
    if (GanttIntervals[a]) return GanttCmd('AjaxSetGanttInterval', { GanttInterval: GanttIntervals[a], ContentType: ct });
    if (GanttStarts[a]) return GanttCmd('AjaxSetGanttStart', { GanttStart: GanttStarts[a], ContentType: ct, SelectedDataType: 'cysafen.BaseDataSet', SelectedTableId: sel.table || '', SelectedRecordId: sel.id || '' });
    if (a === 'OnGanttRevertToDefaults') return GanttCmd('AjaxRevertGanttToDefaults', { ContentType: ct });
    return RunMenuCmd(cmd, grid.getAttribute('data-dbtable') || '', '');
}

// ---- the Gantt column: each row's bar from its Start / Finish on the session's scale (start date, pixels a day);
// dragging a bar moves the task's start, dragging its right end changes its finish date
function GanttCmd(action, args) {
    return GetJson(action, args).then(function (r) { Status(r.Success ? '' : r.Error); return LoadGrid(); });
}
function GanttDate(s) { return new Date(String(s || '').replace(/(T\d\d:\d\d:\d\d).*$/, '$1')); }
function GanttDateText(d) {
    function p(n) { return (n < 10 ? '0' : '') + n; }
    return d.getFullYear() + '-' + p(d.getMonth() + 1) + '-' + p(d.getDate()) + ' ' + p(d.getHours()) + ':' + p(d.getMinutes()) + ':' + p(d.getSeconds());
}
function DrawGanttBars(grid) {
    var cells = grid.querySelectorAll('div.ganttcelldiv'), scale = null;
    Array.prototype.forEach.call(cells, function (div) {
        var v, s; try { v = JSON.parse(div.getAttribute('data-gantt-values')); s = JSON.parse(div.getAttribute('data-gantt-scale')); } catch (x) { return; }
        scale = s;
        var t0 = GanttDate(s.Start), ppd = s.dPixelsPerDay || 10, start = GanttDate(v.Start), finish = GanttDate(v.Finish);
        if (isNaN(start) || isNaN(finish)) return;
        div.style.cssText = 'position:relative;height:18px;overflow:hidden';
        var bar = document.createElement('div'); bar.className = 'ganttbar';
        bar.title = String(v.ToolTip || v.Name).replace(/\[CRLF\]/g, '\n');
        bar.style.cssText = 'position:absolute;top:3px;height:12px;background:' + (v.Summary === 'true' ? '#333' : '#4a7fb5') + ';left:' + ((start - t0) / 864e5 * ppd) + 'px;width:' + Math.max(3, (finish - start) / 864e5 * ppd) + 'px';
        div.appendChild(bar);
        if (v.Summary === 'true') return;
        var end = document.createElement('div'); end.className = 'ganttend';
        end.style.cssText = 'position:absolute;right:0;top:0;width:5px;height:100%;cursor:ew-resize;background:#123';
        bar.appendChild(end); bar.style.cursor = 'move';
        bar.onmousedown = function (e) { GanttDrag(e, bar, v, e.target === end ? 'finish' : 'start', start, finish, ppd); };
    });
    // the Gantt header: its start date and the zoom (pixels a day)
    var th = grid.querySelector('th[data-key="Gantt_Property"]');
    if (th && scale && !th.querySelector('.ganttzoom'))
        th.insertAdjacentHTML('beforeend', ' <span class="ganttzoom">' + GanttDateText(GanttDate(scale.Start)).substr(0, 10)
            + ' <button type="button" onclick="GanttZoom(0.5)">-</button><button type="button" onclick="GanttZoom(2)">+</button>'
            + ' <button type="button" onclick="AutoSchedule()">Auto schedule</button><button type="button" onclick="PrintGantt()">Print</button></span>');
}
// all project tasks scheduled from their links (the server works on; its progress is asked for until done)
function AutoSchedule() {
    function Next(restart) {
        return GetJson('AjaxGetAutoScheduleStatus', { Restart: restart, sAutoScheduleProjectTasksId: '' }).then(function (r) {
            if (!r.Success) { Status(r.Error); return; }
            Status('Auto schedule: ' + (r.sProgress || '') + ' ' + r.nPercentage + '%');
            return r.bStarted ? LoadGrid() : new Promise(function (ok) { setTimeout(ok, 1000); }).then(function () { return Next(false); });
        });
    }
    return Next(true);
}
// the selected task's project as a printable Gantt chart, in a new window
function PrintGantt() {
    var sel = window.SelectedRecord; if (!sel) { Status('Select a task or project first'); return; }
    var g = document.querySelector('#content tr[data-id="' + sel.id + '"] .ganttcelldiv'), table = g ? JSON.parse(g.getAttribute('data-gantt-values')).DbTable : sel.table;   // a project's row is of Projects
    var w = window.open('', '_blank');
    return GetJson('AjaxGetPrintableProjectTaskGanttFromSelectedRecord', { ContentType: CurrentContentType, SelectedRecordId: sel.id, SelectedTableId: table, SelectedDataType: 'cysafen.BaseDataSet' }).then(function (r) {
        if (!r.success) { w.close(); Status(r.message); return; }
        w.document.write(r.sPrintableReport); w.document.close(); w.print();
    });
}
function GanttZoom(f) {
    var div = document.querySelector('#content div.ganttcelldiv'), s = JSON.parse(div.getAttribute('data-gantt-scale'));
    return GanttCmd('AjaxSetGanttPixelsPerDay', { GanttPixelsPerDay: (s.dPixelsPerDay || 10) * f, ContentType: CurrentContentType });
}
function GanttDrag(e, bar, v, what, start, finish, ppd) {
    e.preventDefault(); e.stopPropagation();
    var x0 = e.clientX, left = parseFloat(bar.style.left), width = parseFloat(bar.style.width);
    function move(m) {
        var dx = m.clientX - x0;
        if (what === 'finish') bar.style.width = Math.max(3, width + dx) + 'px'; else bar.style.left = (left + dx) + 'px';
    }
    function up(m) {
        document.removeEventListener('mousemove', move); document.removeEventListener('mouseup', up);
        var days = Math.round((m.clientX - x0) / ppd); if (!days) { bar.style.left = left + 'px'; bar.style.width = width + 'px'; return; }
        var args = { ContentType: CurrentContentType, RecordId: v.GUID, DbTable: v.DbTable };
        if (what === 'finish') args.NewFinishDate = GanttDateText(new Date(finish.getTime() + days * 864e5)); else args.NewStartDate = GanttDateText(new Date(start.getTime() + days * 864e5));
        GetJson(what === 'finish' ? 'AjaxSetGanttRecordFinishDate' : 'AjaxSetGanttRecordStartDate', args).then(function (r) {
            Status(r.Success ? (what === 'finish' ? 'Finish: ' + args.NewFinishDate : 'Start: ' + args.NewStartDate) : r.Error); return LoadGrid();
        });
    }
    document.addEventListener('mousemove', move); document.addEventListener('mouseup', up);
}

// ---- the filter tree: right-click shows active / inactive items; the week arrows move the date filter a week
var ShowActiveValues = { ShowFilterTreeActiveItemsOnly: 0, ShowFilterTreeActiveAndInactiveItems: 1, ShowFilterTreeInactiveItemsOnly: 2 };
document.addEventListener('contextmenu', function (e) {
    var tree = e.target.closest ? e.target.closest('#filterpanel .filtertree') : null; if (!tree) return;
    e.preventDefault();
    GetJson('AjaxGetFilterTreeContextMenu', {}).then(function (r) {
        if (!r.result) { Status(r.message); return; }
        ShowMenu(e, MenuItems(r.HtmlString), function (cmd) {
            GetJson('AjaxShowFilterActiveItems', { ShowActive: ShowActiveValues[cmd.PerformMenuAction] }).then(ReloadFilterTree);
        });
    });
});
// the tree again, its boxes checked as the filter shown
function ReloadFilterTree() {
    return LoadInto('filterpanel', 'AjaxGetFilterTreePartialView', { ContentType: CurrentContentType }).then(CheckFilterBoxes);
}
function CheckFilterBoxes() {
    Array.prototype.forEach.call(document.querySelectorAll('#filterpanel input.filteritem'), function (c) {
        c.checked = (CurrentFilter[c.getAttribute('data-key')] || []).indexOf(c.value) >= 0;
    });
}
function FilterWeek(WeekOffset) {
    return GetJson('AjaxGetFilterJsonStringByWeekOffset', { ContentType: CurrentContentType, CurrentFilterJsonString: JSON.stringify(CurrentFilter), WeekOffset: WeekOffset }).then(function (r) {
        if (!r.status) { Status(r.retryError || r.error); return; }
        CurrentFilter = JSON.parse(r.FilterJsonString); CheckFilterBoxes();
        return LoadGrid();
    });
}

// ---- the folder editor: right-click a folder to rename it (its records move with it)
document.addEventListener('contextmenu', function (e) {
    var li = e.target.closest ? e.target.closest('.foldereditor li') : null; if (!li) return;
    e.preventDefault();
    var box = li.querySelector('input.editoritem'), d = li.closest('.foldereditor'), folder = box.value.replace(/^FOLD:/, '');   // the item's value: FOLD:<folder>
    GetJson('AjaxGetFolderEditorContextMenu', { SelectedFolder: folder }).then(function (r) {
        if (!r.Success) { Status(r.Message); return; }
        ShowMenu(e, MenuItems(r.Message), function () {
            var name = prompt('Rename folder', folder); if (!name || name === folder) return;
            GetJson('AjaxRenameFolder', { DbTable: d.getAttribute('data-table'), OldFolder: folder, NewFolder: name }).then(function (x) {
                if (!x.Success) { Status(x.Message); return; }
                box.value = 'FOLD:' + name; box.nextSibling.textContent = ' ' + name.split(':').pop(); Status('Folder renamed'); if (CurrentContentType) LoadGrid();
            });
        });
    });
});

// ---- Delete: the selected rows (Ctrl+click selects several)
function DeleteSelectedRecords() {
    var grid = document.querySelector('#content table.ig-grid'); if (!grid) return;
    var table = grid.getAttribute('data-dbtable') || '', ids = Array.prototype.map.call(grid.querySelectorAll('tr.ig-selected[data-id]'), function (r) { return r.getAttribute('data-id'); });
    if (!ids.length) { Status('Select the rows to delete first'); return; }
    if (!confirm('Delete ' + ids.length + (ids.length === 1 ? ' record?' : ' records?'))) return;
    var done = ids.length === 1
        ? GetJson('AjaxDeleteContentRecord', { ContentType: CurrentContentType, TableId: table, RecordId: ids[0] }).then(function (r) { return r.success ? 'Deleted' : 'Not deleted: ' + r.message; })
        : GetJson('AjaxDeleteMultipleContentRecords', { ContentType: CurrentContentType, DbTableIds: ids.map(function () { return table; }).join(','), DbRecordIds: ids.join(',') })
            .then(function (r) { return r.success ? (r.resultMessage || r.resultFinalMessage) : 'Not deleted: ' + r.message; });
    return done.then(function (s) { Status(s); document.getElementById('propertypanel').innerHTML = ''; return LoadGrid(); });
}

// ---- another user's change to the table shown reloads its grid (not while a cell is being edited)
setInterval(function () {
    if (!CurrentContentType || !document.querySelector('#content .recordsetgrid') || document.querySelector('#content .ig-editor')) return;
    GetJson('AjaxIsContentTypeUpdated', { ContentType: CurrentContentType }).then(function (r) { if (r.IsUpdated) LoadGrid(); });
}, 30000);

// ---- task links (the link details' tables name these): unlink, the link's type and lag, the other task, clear all
function ReloadTaskLinks(d) {
    return Get('AjaxProjectTaskLinkDetailsPartialView', { ProjectTaskId: d.getAttribute('data-projecttaskid') }).then(function (r) { return r.text(); }).then(function (h) { d.outerHTML = h; });
}
function OnAddDeleteProjectTaskLink(IsPredecessor, PredecessorId, SuccessorId) {
    var d = document.querySelector('.tasklinkdetails');
    return GetJson('AjaxProjectTaskUnlinkSuccessor', { ProjectTaskPredecessorId: PredecessorId, ProjectTaskSuccessorId: SuccessorId }).then(function (r) {
        Status(r.Success ? 'Unlinked' : 'Not unlinked: ' + r.Message); return ReloadTaskLinks(d);
    });
}
function OnEditProjectTaskLink(IsPredecessor, PredecessorId, SuccessorId) {
    var d = document.querySelector('.tasklinkdetails'), p = d.querySelector('.tasklinktypepanel') || d.appendChild(Object.assign(document.createElement('div'), { className: 'tasklinktypepanel' }));
    return Get('AjaxProjectTaskLinkTypePartialView', { ProjectTaskId: d.getAttribute('data-projecttaskid'), ProjectTaskPredecessorId: PredecessorId, ProjectTaskSuccessorId: SuccessorId })
        .then(function (r) { return r.text(); }).then(function (h) { p.innerHTML = h; });
}
function SaveTaskLinkType(b) {
    var t = b.closest('.tasklinktype'), d = b.closest('.tasklinkdetails');
    return GetJson('AjaxSetProjectTaskLinkType', { ProjectTaskId: t.getAttribute('data-projecttaskid'), ProjectTaskPredecessorId: t.getAttribute('data-predecessorid'),
        ProjectTaskSuccessorId: t.getAttribute('data-successorid'), LinkType: t.querySelector('#linktype').value, LagDays: t.querySelector('#linklag').value }).then(function (r) {
        Status(r.Success ? 'Link saved' : 'Not saved: ' + r.Message); return ReloadTaskLinks(d);
    });
}
function OnEditProjectTask(IsPredecessor, PredecessorId, SuccessorId) { OpenRecord('ProjectTasks', IsPredecessor === '1' ? PredecessorId : SuccessorId); }
function ClearTaskLinks(b) {
    var d = b.closest('.tasklinkdetails'); if (!confirm('Clear all links of this task?')) return;
    return GetJson('AjaxClearAllProjectTaskLinks', { ProjectTaskId: d.getAttribute('data-projecttaskid') }).then(function (r) {
        Status(r.Success ? 'Links cleared' : 'Not cleared: ' + r.Message); return ReloadTaskLinks(d);
    });
}

// ---- the filter tree: a project's "+" lists its subprojects (loaded on demand); a click filters by that one subproject
// (the server sets the one value for its key, and its project with it), the checkboxes showing the filter as before
function ShowTreeListSubitems(a) {
    var c = a.parentNode.querySelector('input.filteritem'), key = c.getAttribute('data-key');
    return GetJson('AjaxGetTreeListSubitems', { ItemText: c.parentNode.textContent.trim(), ItemValue: c.value, ItemType: key }).then(function (r) {
        if (!r.success) { Status(r.Msg); return; }
        var ul = a.parentNode.querySelector('ul.subitems') || a.parentNode.appendChild(Object.assign(document.createElement('ul'), { className: 'subitems' }));
        ul.innerHTML = MenuItems(r.JsonResult).map(function (m) {
            return '<li><a href="#" class="subitem" data-key="' + key + '" data-valuekey="' + String(m.valuekey).replace(/"/g, '&quot;') + '" onclick="FilterBySubitem(this); return false;">'
                + String(m.text).replace(/</g, '&lt;') + '</a></li>';
        }).join('') || '<li>No subprojects</li>';
    });
}
function FilterBySubitem(a) {
    return GetJson('AjaxGetFilterJsonString', { ContentType: CurrentContentType, CurrentFilterJsonString: JSON.stringify(CurrentFilter), FilterText: a.textContent,
        FilterValue: a.getAttribute('data-valuekey'), FilterType: a.getAttribute('data-key') }).then(function (r) {
        if (!r.status) { Status(r.retryError || r.error); return; }
        CurrentFilter = JSON.parse(r.FilterJsonString); CheckFilterBoxes();
        return LoadGrid();
    });
}

// ---- the calendar: an item dragged to another day moves there (its time of day and length kept); the weeks shown list
// every day, so a day without items takes a drop (and a double-click, a new record) too; the filter's week is shown even
// without items, and with no items and no week in the filter, this week
function CalendarDays(days) {
    var f = CalendarFilterDays(), k = Object.keys(days).concat(f).sort(), w = f.length ? GanttDate(f[0] + 'T00:00:00').getDay() : 1;   // weeks start on the filter's first day (else Monday)
    if (!k.length) k = [GanttDateText(new Date()).substr(0, 10)];
    var d = GanttDate(k[0] + 'T00:00:00'), end = GanttDate(k[k.length - 1] + 'T00:00:00');
    d.setDate(d.getDate() - (d.getDay() + 7 - w) % 7); end.setDate(end.getDate() + (w + 6 - end.getDay()) % 7);
    for (; d <= end; d.setDate(d.getDate() + 1)) { var s = GanttDateText(d).substr(0, 10); days[s] = days[s] || []; }
    return days;
}
// the filter's week as its first and last day (yyyy-mm-dd): the Week arrows' "from ~ to" (to included), or this, last or
// next week (from Monday, the default week start); [] for any other date range
function CalendarFilterDays() {
    var r = String((CurrentFilter['Date range'] || [])[0] || ''), p = r.split(' ~ '), w = { 'This week': 0, 'Last week': -7, 'Next week': 7 }[r], a = new Date(p[0]), b = new Date(p[1]);
    if (w !== undefined) { a = new Date(); a.setHours(0, 0, 0, 0); a.setDate(a.getDate() + w - (a.getDay() + 6) % 7); b = new Date(a); b.setDate(b.getDate() + 6); }
    if (isNaN(a) || isNaN(b)) return [];
    return [a, b].map(function (x) { return GanttDateText(x).substr(0, 10); });
}
var CalendarDragged = null;
function CalendarDragStart(e, a) { CalendarDragged = a; e.dataTransfer.setData('text/plain', a.getAttribute('data-id')); }
function CalendarDrop(e, tr) {
    e.preventDefault(); var a = CalendarDragged; CalendarDragged = null; if (!a) return;
    var s = GanttDate(a.getAttribute('data-start')), f = GanttDate(a.getAttribute('data-end')), n = GanttDate(tr.getAttribute('data-day') + 'T00:00:00');
    n.setHours(s.getHours(), s.getMinutes(), s.getSeconds());
    var nf = new Date(n.getTime() + Math.max(0, f - s));
    // the item's id names its table and record (ContentType~Table~GUID); only a database record moves
    return GetJson('AjaxIsDatabaseRecord', { ObjectTable: a.getAttribute('data-table'), ObjectRecordId: a.getAttribute('data-id') }).then(function (r) {
        if (!r.success) { Status(r.result); return; }
        return GetJson('AjaxMoveRecord', { ContentType: CurrentContentType, DbTable: r.tablename, RecordId: r.recordid, StartDate: GanttDateText(n), EndDate: GanttDateText(nf) }).then(function (x) {
            Status(x.Success ? 'Moved to ' + tr.getAttribute('data-day') : x.Error); return LoadGrid();
        });
    });
}

// ---- a record's Name in the property grid: the names of its table that start with what is typed (AjaxQueryStartsWith)
// pop up under it, so a clash shows before the name is saved; a click takes that name
document.addEventListener('input', function (e) {
    var el = e.target; if (!el.matches || !el.matches('#propertypanel input[id$=".NameId"]')) return;
    var pop = document.getElementById('startswithpopup'); if (pop) pop.remove();
    if (!el.value) return;
    GetJson('AjaxQueryStartsWith', { DbTableName: el.id.replace(/\.NameId$/, ''), FindPartialName: el.value }).then(function (r) {
        if (!r.Success) { Status(r.Error); return; }
        if (!r.QueryErrors) return;
        return GetJson('AjaxGetCsvItemsInPopupList', { CsvItems: r.QueryErrors, OnClickFunction: 'PickStartsWithName', OnDragStartFunction: '' }).then(function (p) {
            if (!p.result) { Status(p.message); return; }
            var div = document.getElementById('startswithpopup') || el.parentNode.appendChild(Object.assign(document.createElement('div'), { id: 'startswithpopup' }));
            div.style.cssText = 'position:absolute;background:#fff;border:1px solid #888;z-index:10;max-height:200px;overflow:auto';
            div.onmousedown = function (m) { m.preventDefault(); };   // the field keeps its focus (it saves when it loses it)
            div.innerHTML = p.HtmlString; div.field = el;
        });
    });
});
document.addEventListener('focusout', function (e) { var div = document.getElementById('startswithpopup'); if (div && div.field === e.target) div.remove(); });
function PickStartsWithName(name) {
    var div = document.getElementById('startswithpopup'); if (!div) return;
    div.field.value = name; div.remove();
}

// ---- a new record the user's rules don't let stand as it is (a time log with no project where one is required): what it needs
function CheckCanSaveRecord(table, id) {
    return GetJson('AjaxCanSaveContentRecord', { ContentType: CurrentContentType, TableId: table, RecordId: id }).then(function (r) {
        if (!r.success || !r.CanSaveContentRecord) Status('Not complete: ' + r.message);
    });
}

// ---- a menu's "New <type>" (a project's "New project task", a time log's "New time log"): a record of that type made from
// the menu's record (its values copied, as st's editor does), shown in its type's grid and opened in the property grid
function NewRecordOfType(cmd) {
    var s = cmd.SenderRecordset || {};
    return GetJson('AjaxGetContentTypeFromObjectType', { ObjectType: cmd.CreateNewObjectType }).then(function (r) {
        if (!r.success) { Status(r.message); return; }
        return GetJson('AjaxCreateNewContentRecord', { ContentType: r.ContentType, SelectedDataType: 'cysafen.BaseDataSet', SelectedTableId: s.tablename || '', SelectedRecordId: s.recordid || '', FilterJsonString: '{}' }).then(function (n) {
            if (!n.recordid) { Status(n.sPromptEditText || n.body || n.result || n.message); return; }
            return LoadContent(r.ContentType).then(function () { SelectedRecord = { table: n.tablename, id: n.recordid }; OpenRecord(n.tablename, n.recordid); return CheckCanSaveRecord(n.tablename, n.recordid); });
        });
    });
}
