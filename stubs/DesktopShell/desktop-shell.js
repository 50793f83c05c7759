// Stand-in for the desktop shell (the host program the app runs in as the desktop app): what its preload script puts on the
// page before the front end starts. MSKAPP marks the desktop app; window.ipcRenderer carries the messages. The shell keeps
// its own state (the signed-in token, the machine's desktop token, whether the window takes locations), answers what the
// page asks from it, tells the front end the workspace's address (MSKURL), records every message the page sends, and carries out what it can here: it signs in, opens its
// windows (main, search box, welcome) and passes the workspace's requests to them. What it would do on the machine
// (capture a window, reveal a file, open dev tools, sip calls, the OS clipboard, the system browser) is recorded only.
// window.desktopShell is its handle for a user (the small panel at the bottom left) and for tests.
(function () {
  'use strict';
  var api = location.origin + '/api';
  var store = window.localStorage;
  var listeners = {};
  var sent = [];
  var canSetLocation = false;
  var kind = function () {
    var h = location.hash;
    return h.indexOf('#/desktop/search-box') === 0 ? 'search-box' : h.indexOf('#/desktop/welcome') === 0 ? 'welcome' :
      h.indexOf('#/desktop/send-email') === 0 ? 'email' : 'main';
  };

  window.MSKAPP = true;
  // The OS of the machine the shell runs on, as its platform setting names it (navigator.platform's values: Win32, MacIntel,
  // Linux x86_64); the page reads it from navigator.platform. Windows unless the setting says otherwise.
  var platform = store.getItem('desktop-shell:platform') || 'Win32';
  Object.defineProperty(navigator, 'platform', { get: function () { return platform; } });
  // The workspace the app is connected to (the page is not at the workspace's root, so the front end can't take it from there).
  window.MSKURL = api;

  function push(channel, arg) {
    (listeners[channel] || []).slice().forEach(function (fn) { fn({ sender: 'desktop-shell' }, arg); });
    return (listeners[channel] || []).length;
  }

  function post(path, body, token) {
    var headers = { 'Content-Type': 'application/json' };
    if (token) headers.Authorization = 'Bearer ' + token;
    return fetch(api + path, { method: 'POST', headers: headers, body: JSON.stringify(body || {}) })
      .then(function (r) { return r.ok ? r.text() : Promise.reject(new Error(r.status + ' ' + path)); });
  }

  // The machine's desktop token: the server issues it once, the shell keeps it.
  function desktopToken() {
    var t = store.getItem('desktop-shell:desktop-token');
    if (t) return Promise.resolve(t);
    return post('/desktop/shell/token').then(function (text) {
      t = JSON.parse(text);
      store.setItem('desktop-shell:desktop-token', t);
      return t;
    });
  }

  function signedInToken() { return store.getItem('desktop-shell:token'); }

  // A sign-in token for the account this machine's desktop token made (on the welcome page), if there is one.
  function tokenOfMachineAccount() {
    return desktopToken().then(function (dt) { return post('/desktop/shell/sign-in', { DesktopToken: dt }); })
      .then(function (text) { return text ? JSON.parse(text) : null; }, function () { return null; });
  }

  // log-me-in: the welcome window gets the machine's desktop token ("D:" marks it); the other windows the signed-in token,
  // or after the shell's own sign-in when it has none.
  function answerLogin() {
    if (kind() === 'welcome') {
      desktopToken().then(function (dt) { push('here-is-your-auth', 'D:' + dt); });
      return;
    }
    var t = signedInToken();
    if (t) { push('here-is-your-auth', t); return; }
    tokenOfMachineAccount().then(function (tk) {
      if (tk) { store.setItem('desktop-shell:token', tk); push('here-is-your-auth', tk); }
      else showSignIn(function (tk2) { push('here-is-your-auth', tk2); });
    });
  }

  // A window that needs a sign-in again: the shell forgets the token it held and signs in anew, then starts the window again
  // (the main window at home, not at the page's own sign-in it was sent to).
  // The welcome window is where a machine without an account signs up, so it stays as it is.
  function needLogin() {
    if (kind() === 'welcome') return;
    store.removeItem('desktop-shell:token');
    showSignIn(function () { if (kind() === 'main') history.replaceState(null, '', '#/'); location.reload(); });
  }

  var mailWindow = null;
  function openWindow(what, route) {
    var t = signedInToken() || '';
    // A mail window on a draft (route: #/desktop/send-email?...), in place of the one open.
    if (what === 'email') { if (mailWindow) mailWindow.close(); return (mailWindow = window.open(location.pathname + route + '&auth=' + encodeURIComponent(t))); }
    if (what === 'search-box') return window.open(location.pathname + '#/desktop/search-box?auth=' + encodeURIComponent(t), 'desktop-search-box');
    if (what === 'welcome' || what === 'onboarding') return window.open(location.pathname + '#/desktop/welcome', 'desktop-welcome');
    return window.open(location.pathname + '#/', 'desktop-main');
  }

  // What the workspace asks of the shell (open the dashboard at a route, the search box, a mail window, its image picker ...),
  // fetched as it comes.
  var refusedToken = null;
  function takeRequests() {
    var t = signedInToken();
    if (!t || t === refusedToken || kind() !== 'main') return;
    post('/desktop/shell/requests', {}, t).then(function (text) {
      (JSON.parse(text) || []).forEach(function (r) {
        sent.push({ channel: 'workspace-request', args: [r] });
        if (r.What === 'dashboard') {
          if (canSetLocation) push('window-set-location', location.pathname + (r.Route || '#/'));
          window.focus();
          push('window-is-focused');
        } else if (r.What === 'clipboard') {
          store.setItem('desktop-shell:clipboard', r.Text || '');
        } else if (r.What === 'image') panel.querySelector('.desktop-shell-image').click();
        else if (r.What === 'close-email') { if (mailWindow) mailWindow.close(); }
        else openWindow(r.What, r.Route);
      });
    }, function () { refusedToken = t; });
  }
  setInterval(takeRequests, 500);

  // An image picked in the shell's file dialog goes to the page as an <img> (image-selected).
  function pickImage(file) {
    var r = new FileReader();
    r.onload = function () { push('image-selected', '<img src="' + r.result + '" alt="">'); };
    r.readAsDataURL(file);
  }

  // A copy made on the machine, as the shell reports it to the workspace's clipboard history.
  function reportCopy(text) {
    store.setItem('desktop-shell:clipboard', text);
    // A copy the workspace refuses (nothing copied) is listed in the panel, as what came back.
    return post('/desktop/clipboard/entries', { Text: text }, signedInToken())
      .catch(function (e) { sent.push({ channel: 'clipboard-report-refused', args: [e.message] }); render(); });
  }

  function record(channel, args) {
    sent.push({ channel: channel, args: args });
    if (channel === 'log-me-in') answerLogin();
    else if (channel === 'main-window-need-login' || channel === 'search-window-need-login') needLogin();
    else if (channel === 'window-can-set-location') canSetLocation = true;
    else if (channel === 'window-cannot-set-location') canSetLocation = false;
    else if (channel === 'open-url-in-new-window') window.open(args[0], '_blank');
    render();
  }

  window.ipcRenderer = {
    on: function (channel, fn) { (listeners[channel] = listeners[channel] || []).push(fn); return this; },
    removeListener: function (channel, fn) { listeners[channel] = (listeners[channel] || []).filter(function (f) { return f !== fn; }); return this; },
    send: function (channel) { record(channel, Array.prototype.slice.call(arguments, 1)); }
  };
  window.electronClipboard = {
    writeText: function (text) { store.setItem('desktop-shell:clipboard', text); record('clipboard-write', [text]); },
    write: function (data) { store.setItem('desktop-shell:clipboard', data && data.text || ''); record('clipboard-write', [data]); },
    writeHTML: function (html) { record('clipboard-write-html', [html]); }
  };
  // The workspaces the app is connected to: this one, and those connected since (kept by the shell).
  var wsListeners = {};
  function workspaces() {
    var list = JSON.parse(store.getItem('desktop-shell:workspaces') || '[]');
    if (!list.some(function (w) { return w.Url === location.origin; }))
      list.unshift({ Id: location.origin, Name: location.host, Color: '', DataIcon: '', Version: '', IsDesktop: false, IsOnline: true, Url: location.origin });
    return list;
  }
  window.workspaces = {
    on: function (channel, fn) { (wsListeners[channel] = wsListeners[channel] || []).push(fn); return this; },
    send: function (channel, arg) {
      record(channel, Array.prototype.slice.call(arguments, 1));
      var list = workspaces();
      if (channel === 'workspaces-list') (wsListeners['workspaces-list-response'] || []).forEach(function (fn) { fn({}, JSON.stringify(list)); });
      else if (channel === 'workspaces-connect' && arg) {
        list.push({ Id: arg, Name: arg.replace(/^https?:\/\//, ''), Color: '', DataIcon: '', Version: '', IsDesktop: false, IsOnline: true, Url: arg });
        store.setItem('desktop-shell:workspaces', JSON.stringify(list));
      } else if (channel === 'workspaces-disconnect') {
        store.setItem('desktop-shell:workspaces', JSON.stringify(list.filter(function (w) { return arg ? w.Id !== arg : w.Url !== location.origin; })));
      } else if (channel === 'workspaces-switch-to') {
        var w = list.filter(function (x) { return x.Id === arg; })[0];
        if (w && w.Url !== location.origin) location.href = w.Url + '/desktop.html';
      } else if (channel === 'workspaces-open-command-bar') openWindow('search-box');
    }
  };
  window.electronShell = { openExternal: function (url) { record('open-external', [url]); } };
  window.osElectron = {
    uptime: function () { return Math.round(performance.now() / 1000); },
    version: function () { return navigator.userAgent; },
    release: function () { return ''; },
    totalmem: function () { return -1; },
    freemem: function () { return -1; }
  };
  window.addEventListener('focus', function () { push('window-is-focused'); });

  window.desktopShell = {
    sent: sent,
    push: push,
    openWindow: openWindow,
    reportCopy: reportCopy,
    pickImage: pickImage,
    clipboard: function () { return store.getItem('desktop-shell:clipboard'); },
    signOut: function () { store.removeItem('desktop-shell:token'); },
    get canSetLocation() { return canSetLocation; }
  };

  // The shell's own sign-in (its login window), against the workspace's sign-in.
  function showSignIn(then) {
    var old = document.getElementById('desktop-shell-signin');
    if (old) old.remove();
    var box = document.createElement('form');
    box.id = 'desktop-shell-signin';
    box.style.cssText = 'position:fixed;inset:0;z-index:2147483647;display:flex;flex-direction:column;gap:8px;align-items:center;justify-content:center;background:#f4f4f8;font:14px sans-serif';
    box.innerHTML = '<b>Desktop app: sign in to the workspace</b><input name="user" placeholder="User name"><input name="password" type="password" placeholder="Password">' +
      '<button type="button">Sign in</button><a href="#/desktop/welcome">Create an account</a><span class="desktop-shell-error" style="color:#b00"></span>';
    box.querySelector('a').onclick = function (e) { e.preventDefault(); box.remove(); openWindow('welcome'); };
    box.onsubmit = function (e) { e.preventDefault(); signIn(); };
    box.querySelector('button').onclick = box.onsubmit;
    function signIn() {
      post('/login/create', { UserName: box.user.value, Password: box.password.value }).then(function (token) {
        store.setItem('desktop-shell:token', token);
        box.remove();
        then(token);
      }, function () { box.querySelector('.desktop-shell-error').textContent = 'Invalid user name or password'; });
    }
    document.documentElement.appendChild(box);
  }

  // The panel: what the page sent, and a way to push each message the page listens on.
  var panel;
  function render() {
    if (!panel) return;
    panel.querySelector('.desktop-shell-sent').textContent = sent.slice(-6).map(function (s) { return s.channel + ' ' + JSON.stringify(s.args); }).join('\n');
  }
  function buildPanel() {
    panel = document.createElement('details');
    panel.id = 'desktop-shell-panel';
    panel.style.cssText = 'position:fixed;left:50%;transform:translateX(-50%);bottom:4px;z-index:2147483646;max-width:420px;font:11px sans-serif;background:#fff;border:1px solid #ccc;padding:2px 6px;opacity:.9';
    panel.innerHTML = '<summary>Desktop shell</summary>' +
      '<div><select class="desktop-shell-channel">' + ['window-set-location', 'set-commands', 'clear-search-box', 'image-selected', 'search-box-was-opened',
        'window-is-focused', 'refresh-frontend-settings'].map(function (c) { return '<option>' + c + '</option>'; }).join('') + '</select>' +
      ' <input class="desktop-shell-arg" placeholder="argument"> <button class="desktop-shell-push">Push</button></div>' +
      '<div><input class="desktop-shell-copy" placeholder="text copied on the machine"> <button class="desktop-shell-report">Copy</button></div>' +
      '<div>Pick an image: <input type="file" accept="image/*" class="desktop-shell-image"></div>' +
      '<div><button data-open="search-box">Search box</button> <button data-open="main">Main window</button> <button data-open="welcome">Welcome</button></div>' +
      '<pre class="desktop-shell-sent" style="white-space:pre-wrap;margin:2px 0"></pre>';
    panel.querySelector('.desktop-shell-push').onclick = function () {
      var c = panel.querySelector('.desktop-shell-channel').value, a = panel.querySelector('.desktop-shell-arg').value;
      push(c, c === 'refresh-frontend-settings' ? a === 'true' : a);
    };
    panel.querySelector('.desktop-shell-image').onchange = function (e) { if (e.target.files[0]) pickImage(e.target.files[0]); };
    panel.querySelector('.desktop-shell-report').onclick = function () { reportCopy(panel.querySelector('.desktop-shell-copy').value); };
    panel.querySelectorAll('[data-open]').forEach(function (b) { b.onclick = function () { openWindow(b.getAttribute('data-open')); }; });
    document.documentElement.appendChild(panel);
    render();
  }
  if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', buildPanel); else buildPanel();
})();
