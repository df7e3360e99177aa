// Stand-in for the client side of Infragistics' igGrid / igTreeGrid (jQuery widgets): a small script, sent with
// each grid, that gives the HTML table GridRenderer draws its features: row/cell selection, cell editing,
// tree rows collapsing, and the client events the model names (ui objects carry what the app's handlers read).
namespace Infragistics.Web.Mvc
{
	internal static class GridScript
	{
		internal const string Source = @"
if (!window.igStandIn) {
window.igStandIn = function (id) {
  var t = document.getElementById(id); if (!t) return;
  var ev = {}; (t.getAttribute('data-events') || '').split(';').forEach(function (p) { var i = p.indexOf(':'); if (i > 0) ev[p.substr(0, i)] = p.substr(i + 1); });
  function fire(name, ui) { var f = window[ev[name]]; ui.owner = t; if (typeof f === 'function') return f({ type: name, target: t }, ui); }
  var ro = (t.getAttribute('data-readonly') || '').split(',');
  var trig = parseInt(t.getAttribute('data-edit') || '0', 10);
  function rowOf(td) { var tr = td.parentNode; return { element: tr, id: tr.getAttribute('data-id'), index: Array.prototype.indexOf.call(tr.parentNode.children, tr) }; }
  function select(td, add) {
    if (!add || !t.hasAttribute('data-multiple')) Array.prototype.forEach.call(t.querySelectorAll('tr.ig-selected'), function (r) { r.classList.remove('ig-selected'); });
    td.parentNode.classList.add('ig-selected');
    var row = rowOf(td), cell = { element: td, columnKey: td.getAttribute('data-key'), rowId: row.id };
    var rows = Array.prototype.map.call(t.querySelectorAll('tr.ig-selected > td:first-child'), rowOf);
    if (t.hasAttribute('data-selection')) { fire('rowSelectionChanged', { row: row, rows: rows }); fire('cellSelectionChanged', { cell: cell, cells: [cell] }); fire('activeCellChanged', { cell: cell }); }
  }
  function edit(td) {
    var key = td.getAttribute('data-key');
    if (!trig || !key || ro.indexOf(key) >= 0 || td.querySelector('input,select,textarea,img,button')) return;
    var target = td.querySelector('.searchableitem') || td, old = target.textContent;
    var row = rowOf(td);
    if (fire('editCellStarting', { rowID: row.id, columnKey: key, value: old }) === false) return;
    var inp = document.createElement('input'); inp.type = 'text'; inp.value = old; inp.className = 'ig-editor';
    target.textContent = ''; target.appendChild(inp); inp.focus(); inp.select();
    fire('editCellStarted', { rowID: row.id, columnKey: key, value: old, editor: inp });
    var done = false;
    function end(keep) {
      if (done) return; done = true;
      var v = keep ? inp.value : old; target.removeChild(inp); target.textContent = v;
      fire('editCellEnded', { rowID: row.id, columnKey: key, value: v, oldValue: old, update: keep && v !== old, cellElement: td, element: target });
    }
    inp.addEventListener('keydown', function (e) { if (e.key === 'Enter') { e.preventDefault(); end(true); } else if (e.key === 'Escape') end(false); });
    inp.addEventListener('blur', function () { end(true); });
  }
  t.addEventListener('click', function (e) {
    var tg = e.target.closest ? e.target.closest('.ig-toggle') : null;
    if (tg) { toggle(tg); return; }
    var td = e.target.closest ? e.target.closest('tbody td') : null; if (!td || td.closest('table') !== t) return;
    if (e.target.classList.contains('ig-editor')) return;
    select(td, e.ctrlKey || e.metaKey); if (trig & 1 && !e.ctrlKey && !e.metaKey) edit(td);
  });
  t.addEventListener('dblclick', function (e) { var td = e.target.closest('tbody td'); if (td && (trig & 2)) edit(td); });
  t.addEventListener('keydown', function (e) { var td = e.target.closest('tbody td'); if (td && !e.target.classList.contains('ig-editor') && ((e.key === 'F2' && (trig & 4)) || (e.key === 'Enter' && (trig & 8)))) edit(td); });
  function show(id, on) {
    Array.prototype.forEach.call(t.querySelectorAll('tr[data-parent]'), function (r) {
      if (r.getAttribute('data-parent') !== id) return;
      r.style.display = on ? '' : 'none';
      var tg = r.querySelector('.ig-toggle'); show(r.getAttribute('data-id'), on && (!tg || tg.getAttribute('data-expanded') === 'true'));
    });
  }
  function toggle(tg) {
    var tr = tg.closest('tr'), open = tg.getAttribute('data-expanded') !== 'true';
    tg.setAttribute('data-expanded', open ? 'true' : 'false'); tg.innerHTML = open ? '&#9660;' : '&#9654;';
    show(tr.getAttribute('data-id'), open);
    fire(open ? 'rowExpanded' : 'rowCollapsed', { row: tr, dataRecord: { id: tr.getAttribute('data-id') } });
  }
  Array.prototype.forEach.call(t.querySelectorAll('tbody td'), function (td) { td.tabIndex = -1; });
  fire('rendered', {});
};
}";
	}
}
