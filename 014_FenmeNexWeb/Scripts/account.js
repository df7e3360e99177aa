// The signed-in user's account items (header links in Views/Home/Index.cshtml): Change Password, Zapier key, About,
// and the screens a user right keeps from a user without it.

// the signed-in user's id, kept from the login's answer (Change Password names the user)
var LoggedInUserId = '';
var GetJsonBeforeAccount = GetJson;
GetJson = function (action, args) {
    var p = GetJsonBeforeAccount(action, args);
    if (action === 'AjaxValidateUser') p.then(function (r) { if (r.success) LoggedInUserId = r.UserId; });
    return p;
};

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
