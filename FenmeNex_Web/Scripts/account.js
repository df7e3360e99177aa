// The signed-in user's account items (header links in Views/Home/Index.cshtml): Change Password, Zapier key, About,
// and the screens a user right keeps from a user without it.

// the signed-in user's id, kept from the login's answer (Change Password names the user)
var LoggedInUserId = '';

// a screen that needs a user right (UserSet.UR_...): opened only when the signed-in user has it
function IfUserHasRight(UserRight, fn) {
    return GetJson('AjaxLoggedInUserHasRight', { UserRight: UserRight }).then(function (r) {
        if (r.Success && r.HasRight) return fn();
        document.getElementById('content').innerHTML = '<div class="accessdenied"><h3>' + (r.AccessDeniedTitle || 'Access Denied') + '</h3>' + (r.AccessDeniedMessage || r.Error || '') + '</div>';
    });
}

function AccountPanel(html) {
    document.getElementById('propertypanel').innerHTML = '';
    document.getElementById('filterpanel').innerHTML = '<div class="account">' + html + '</div>';
}

// Change Password: the old password, then the new one twice
function ShowChangePassword() {
    AccountPanel('<h3>Change Password</h3><label>Old password <input type="password" id="pw_old"></label><br><label>New password <input type="password" id="pw_new"></label><br>'
        + '<label>Confirm <input type="password" id="pw_confirm"></label><br><button id="pw_change" onclick="ChangePassword()">Change</button><div id="pw_status"></div>');
}
function ChangePassword() {
    var n = document.getElementById('pw_new').value;
    if (n !== document.getElementById('pw_confirm').value) { Show('pw_status', 'The new passwords do not match.'); return; }
    return GetJson('AjaxChangeUserPassword', { UserId: LoggedInUserId, OldPassword: document.getElementById('pw_old').value, NewPassword: n }).then(function (r) {
        Show('pw_status', r.success ? 'Your password was changed.' : r.result);
    });
}

// Zapier API key: made (shown once), present or not, trace level, revoked
function ShowZapierKey() {
    AccountPanel('<h3>Zapier API key</h3><div id="zk_state"></div><div id="zk_key"></div><button id="zk_generate" onclick="ZapierKeyCmd(\'AjaxGenerateZapierApiKey\')">Generate new key</button> '
        + '<button id="zk_revoke" onclick="ZapierKeyCmd(\'AjaxRevokeZapierApiKey\')">Revoke</button><br><label>Trace level <select id="zk_trace" onchange="ZapierTraceLevel(this.value)">'
        + '<option value="0">0 (off)</option><option value="1">1</option><option value="2">2</option></select></label><div id="zk_status"></div>');
    return ZapierKeyStatus();
}
function ZapierKeyStatus() {
    return GetJson('AjaxGetZapierApiKeyStatus', {}).then(function (r) {
        Show('zk_state', !r.success ? r.result : r.hasactivekey ? 'A key is active: ' + r.keyprefix + '...' : 'No active key');
        document.getElementById('zk_trace').value = r.tracelevel || 0;
    });
}
function ZapierKeyCmd(action) {
    return Post(action, {}).then(function (r) {
        Show('zk_key', r.ApiKey ? 'Your new key (copy it now, it is shown once): ' + r.ApiKey : '');
        Show('zk_status', r.Success ? '' : r.Message);
        return ZapierKeyStatus();
    });
}
function ZapierTraceLevel(n) {
    return Post('AjaxSetZapierTraceLevel', { nTraceLevel: n }).then(function (r) { Show('zk_status', r.success ? 'Trace level ' + n : r.result); });
}

// New customer (an admin's): a new customer database is provisioned (its id, or a new GUID) and added to the catalogue
// of customer databases, which is listed; the page opened with ?cid=<id> works on that database
function ShowNewCustomer() {
    AccountPanel('<h3>New customer</h3><label>Customer id <input id="nc_id" placeholder="(new GUID)"></label><br><button id="nc_provision" onclick="ProvisionNewCustomer()">Provision</button><div id="nc_status"></div><ul id="nc_list"></ul>');
}
function ProvisionNewCustomer() {
    Show('nc_status', 'Provisioning...');
    return GetJson('AjaxProvisionNewCustomer', { CustomerId: document.getElementById('nc_id').value }).then(function (r) {
        Show('nc_status', r.success ? 'Customer ' + r.CustomerId + ' provisioned. Customer databases:' : r.message);
        var ul = document.getElementById('nc_list'); ul.innerHTML = '';
        (r.Customers || []).forEach(function (c) { var a = ul.appendChild(document.createElement('li')).appendChild(document.createElement('a')); a.textContent = c; a.href = AppRoot + '?cid=' + encodeURIComponent(c); a.target = '_blank'; });
    });
}

// Save (st's Ctrl+S on the content shown): the server answers where such content is saved
document.addEventListener('keydown', function (e) {
    if (!(e.ctrlKey && e.key === 's') || !CurrentContentType) return;
    e.preventDefault();
    GetJson('AjaxSaveAppContent', { ContentType: CurrentContentType, FilterJsonString: JSON.stringify(CurrentFilter), SettingsJsonString: CurrentSettings }).then(function (r) { Status(r.message); });
});

// About: the program's message, and the update check
function ShowAbout() {
    document.getElementById('content').innerHTML = '<div class="about"><pre id="about_text"></pre><button id="about_updates" onclick="CheckForUpdates()">Check for updates</button><pre id="about_updatestatus"></pre></div>';
    return GetJson('AjaxGetFenmeNexAboutMessage', {}).then(function (r) { Show('about_text', r.success ? r.title : r.result); });
}
function CheckForUpdates() {
    Show('about_updatestatus', 'Checking...');
    return GetJson('AjaxCheckForUpdates', {}).then(function (r) { Show('about_updatestatus', r.success ? r.title.split("\n").slice(0, 2).join("\n") + '\n\n' + r.body : r.result); });
}

// Google Sheets screen (ShowGoogleSheets): the user's own Google account, signed in through the sign-in app's pop-up
function GoogleAccountStatus() {
    return GetJson('AjaxGetGoogleAccountStatus', {}).then(function (r) { Show('gs_account', !r.success ? r.message : r.bConnected ? 'connected' : 'not connected'); });
}
function GoogleSignIn() {
    return GetJson('AjaxBeginGoogleOAuth', {}).then(function (r) {
        if (!r.success) { Show('gs_status', r.message); return; }
        window.open(r.sAuthUrl, 'googlesignin', 'width=500,height=600');
    });
}
// GoogleOAuthCallback's page calls this in its opener, then closes
function OnGoogleOAuthComplete() { return GoogleAccountStatus(); }
function GoogleSignOut() {
    return GetJson('AjaxClearGoogleTokens', {}).then(function (r) { Show('gs_status', r.success ? 'Signed out' : r.message); return GoogleAccountStatus(); });
}

// Barcode station (Views/Home/BarcodesPartialView.cshtml): the scan's required scans, cancel and clear, tap to start,
// the screen's menu (right click) and the scan defaults
var BarcodePending = null;   // the scan whose required scan n is asked: { bc, n }
// asks the scan's prompts from n on (a prompt whose conditions the task does not meet is skipped), then ends the scan
function BarcodeAsk(bc, n) {
    var p = (bc.Prompts || [])[n];
    BarcodePending = null;
    if (!p) return Post('AjaxProcessBarcodeScanEnd', { BcDataJsonString: JSON.stringify({ BcData: bc }) }).then(function (r) { Show('barcodeprompt', ''); return r; });
    if (!p.bCollectValue) { Show('barcodeprompt', p.sTitle + ': ' + p.sPrompt); p.sValue = ''; return BarcodeAsk(bc, n + 1); }
    return Post('AjaxCheckBarcodeRequiredScanConditions', { PromptJsonString: JSON.stringify(p) }).then(function (r) {
        if (!r.Success) throw r.Error;
        if (!r.NotScannable) { p.sValue = ''; return BarcodeAsk(bc, n + 1); }
        BarcodePending = { bc: bc, n: n };
        Show('barcodeprompt', p.sTitle + ': ' + p.sPrompt);
    });
}
// a required scan's answer, checked against its rules; a failed rule asks it again
function BarcodeAnswer(text) {
    var bc = BarcodePending.bc, n = BarcodePending.n, p = bc.Prompts[n];
    p.sValue = text;
    return Post('AjaxCheckBarcodeRequiredScanRules', { PromptJsonString: JSON.stringify(p) }).then(function (r) {
        if (!r.Success) throw r.Error;
        if (!r.ScanIsOK) { Show('barcodeprompt', r.BarcodeFailedValue); return; }
        return BarcodeAsk(bc, n + 1);
    });
}
// Cancel (the scan in progress is cancelled, as a CANCEL scan) and Clear
function BarcodeCmd(action) {
    BarcodePending = null; Show('barcodeprompt', '');
    return GetJson(action, {}).then(function (r) { Show('barcodestatus', r.Success ? JSON.parse(r.BcDataJsonString).StatusLabel_Text : r.Error); });
}
// tap to start: a button lists its choices; a choice is scanned by its name
function OnClickTapToStartItem(e) {
    var b = e.currentTarget;
    return GetJson('AjaxTapToStartItemChooserHtml', { ItemObjectType: b.getAttribute('data-object-type'), ItemPropertyType: b.getAttribute('data-property-type'), ItemDbTable: b.getAttribute('data-dbtable'),
        ItemText: b.getAttribute('data-text'), ItemValue: b.getAttribute('data-value'), ItemValueId: b.getAttribute('data-valueid'), OnClickFunction: 'OnClickTapToStartChoice' }).then(function (r) {
        document.getElementById('taptostartchoices').innerHTML = r.success ? (r.Html || 'Nothing to choose') : r.Msg;
    });
}
function OnClickTapToStartChoice(value) {
    var li = document.querySelector('#taptostartchoices li[data-value="' + value + '"]');
    document.getElementById('barcodetext').value = li.querySelector('span').textContent.trim();
    document.getElementById('taptostartchoices').innerHTML = '';
    return ScanBarcode().then(function () {   // the buttons show the new choice; the scan's status and prompt stay
        var s = document.getElementById('barcodestatus').textContent, q = document.getElementById('barcodeprompt').textContent;
        return LoadGrid().then(function () { Show('barcodestatus', s); Show('barcodeprompt', q); });
    });
}
// the screen's menu: text size, the barcode grids, defaults, tap to start (kept in the cookie the server reads)
var BarcodeMenuCmds = { ShowBarcodeRequiredScansGridView: 'BARCODEREQGRID', ShowBarcodeMacrosGridView: 'BARCODEMACROSGRID', ShowBarcodeRulesGridView: 'BARCODERULESGRID' };
document.addEventListener('contextmenu', function (e) {
    var d = e.target.closest ? e.target.closest('.barcodescan') : null; if (!d) return;
    e.preventDefault();
    GetJson('AjaxGetBarcodeContextMenu', {}).then(function (r) { PopupMenu(e, r.ContextMenuJsonString, function (cmd) { BarcodeMenuCmd(cmd, d); }); });
});
// a right-click menu at the mouse of the server's menu items (BuildJsonStringFromMenuItems): a click runs fn with the item's action
function PopupMenu(e, json, fn) {
    ShowMenu(e, MenuItems(json).filter(function (m) { return m.MenuCmd && m.MenuCmd.PerformMenuAction; }), function (cmd) { fn(cmd.PerformMenuAction); });
}
function BarcodeMenuCmd(cmd, d) {
    if (cmd === 'LargerText' || cmd === 'SmallerText') { d.style.fontSize = (parseFloat(getComputedStyle(d).fontSize) * (cmd === 'LargerText' ? 1.25 : 0.8)) + 'px'; return; }
    if (BarcodeMenuCmds[cmd]) return LoadContent(BarcodeMenuCmds[cmd]);
    if (cmd === 'ShowTapToStartView') { document.cookie = 'ST-ShowTapToStart=' + (d.querySelector('.taptostart').style.display === 'none') + '; path=/'; return LoadContent('BARCODESCAN'); }
    if (cmd === 'BarcodeDefaults') {
        var f = ['sDefaultUserId', 'sDefaultProjectId', 'sDefaultTaskId', 'sDefaultTaskName', 'sDefaultCategoryId', 'sDefaultText1', 'sDefaultText2', 'sDefaultText3', 'sDefaultLocation', 'sDefaultDevice'];
        document.getElementById('barcodedefaults').innerHTML = '<h4>Barcode Defaults</h4>' + f.map(function (k) { return '<label>' + k.substr(8) + ' <input data-key="' + k + '"></label><br>'; }).join('')
            + '<button id="bc_defaultssave" onclick="SaveBarcodeDefaults()">Save</button>';
        return;
    }
    Show('barcodestatus', 'Not on this page: ' + cmd);
}
function SaveBarcodeDefaults() {
    var a = {}; Array.prototype.forEach.call(document.querySelectorAll('#barcodedefaults input'), function (i) { a[i.getAttribute('data-key')] = i.value; });
    return GetJson('AjaxSetBarcodeDefaults', a).then(function (r) { Show('barcodestatus', r.Success ? 'Defaults saved. ' + (r.BcDataJsonString.StatusLabel_Text || '') : r.Error); });
}

// AI chat (Views/Shared/AiChatWindowPartialView.cshtml): the chat on the selected record or on the project tasks of the filter,
// the AI's changes applied once the user agrees, the reply's display type (right click), the full-page window
function AiChatIds(el) { var d = el.closest('.aichat'); return { sid: d.getAttribute('data-sessionid'), mid: d.getAttribute('data-modelsetid') }; }
// an action that first asks (askfirst: its question answered in a confirm box), then runs with AskFirst false
function AiChatAsk(action, args) {
    args.AskFirst = 'true';
    return Post(action, args).then(function (r) {
        if (!r.success || !r.askfirst) return r;
        if (!confirm(r.asktitle + '\n\n' + r.askmessage.replace(/<[^>]+>/g, ''))) return r;
        args.AskFirst = 'false'; return Post(action, args);
    }).then(function (r) { Status(r.success ? (r.applyreply || r.errormessage || '') : 'AI: ' + r.errormessage); return r; });
}
function AiChatAboutSelected(b) {
    var c = AiChatIds(b);
    if (!SelectedRecord.id) { Status('Select a record in a grid first'); return; }
    return AiChatAsk('AjaxAiSelectPropertiesChange', { AiChatSessionId: c.sid, PropertyType: 'cysafen.BaseDataSet', ContentType: CurrentContentType, SelectedDataType: 'cysafen.BaseDataSet',
        SelectedTable: SelectedRecord.table, SelectedRecordId: SelectedRecord.id, SelectedAiModelSetId: c.mid }).then(function () { return AiChatShowMessages(c.sid, c.mid); });
}
function AiChatAboutRecords(b) {
    var c = AiChatIds(b);
    return Post('AjaxAiQueryForRecordIds', { AiChatSessionId: c.sid, FilterJsonString: JSON.stringify(CurrentFilter) }).then(function (r) {
        if (!r.success) { Status('AI: ' + r.errormessage); return; }
        return AiChatAsk('AjaxAiSelectRecordIdsChange', { AiChatSessionId: c.sid, PropertyType: 'cysafen.BaseDataSet', ContentType: CurrentContentType, SelectedDataType: 'cysafen.ProjectTaskSet',
            RecordIds: r.recordids, SelectedAiModelSetId: c.mid });
    }).then(function () { return AiChatShowMessages(c.sid, c.mid); });
}
// after a reply (AiChatSend): the AI's changes to the selected project or records
function AiChatApplyReply(sid, mid, r) {
    if (!r.success || !(r.hasoneselectedrecord || r.hasrecordids)) return;
    return AiChatAsk(r.hasrecordids ? 'AjaxAiUpdateRecordIds' : 'AjaxAiUpdateSelectedRecord', { AiChatSessionId: sid, AiModelSetId: mid });
}
var AiChatDisplayTypes = { OnAiChatShortSummary: 'ShortSummary', OnAiChatDetailedSummary: 'DetailedSummary', OnAiChatFullResponseSummary: 'RawText' };
document.addEventListener('contextmenu', function (e) {
    var d = e.target.closest ? e.target.closest('.aichat') : null; if (!d) return;
    e.preventDefault();
    var c = AiChatIds(d);
    GetJson('AjaxAiGetChatContextMenu', { AiChatSessionId: c.sid, AiModelSetId: c.mid }).then(function (r) {
        PopupMenu(e, r.JsonResult, function (cmd) {
            if (!AiChatDisplayTypes[cmd]) return AiChatShowMessages(c.sid, c.mid);
            return GetJson('AjaxAiSetChatDisplayType', { AiChatSessionId: c.sid, AiModelSetId: c.mid, AiChatReplyDisplayType: AiChatDisplayTypes[cmd] }).then(function () { return AiChatShowMessages(c.sid, c.mid); });
        });
    });
});
function AiChatFullPage(a) { var c = AiChatIds(a); window.open(Url('GetAiChatWindowFullPageView', { AiChatSessionId: c.sid, AiModelSetId: c.mid }), '_blank'); }
