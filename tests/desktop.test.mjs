import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

// The desktop app: the front end on /desktop.html, inside the desktop shell stand-in, which signs in itself first.
async function shellSignIn(page, user, password) {
  await page.locator('#desktop-shell-signin input[name=user]').fill(user, { timeout: 60000 });
  await page.locator('#desktop-shell-signin input[name=password]').fill(password);
  await page.locator('#desktop-shell-signin button').click();
}

async function openDesktop(app, page = app.page) {
  await page.goto(app.url + 'desktop.html');
  await shellSignIn(page, 'user', 'user-password');
  await page.getByText('Favorites').first().waitFor({ timeout: 60000 });
}

const sent = page => page.evaluate(() => desktopShell.sent.map(s => s.channel));

// A window the shell opens (search box ...), with its page errors counted with the app's.
async function shellWindow(app, what) {
  const [win] = await Promise.all([app.page.context().waitForEvent('page'), app.page.evaluate(w => desktopShell.openWindow(w), what)]);
  win.on('pageerror', e => app.errors.push(String(e)));
  return win;
}

test('desktop: the shell signs in and hands its token over, the home shows its panels; a revoked session, and a sign-out, sign in again through the shell', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openDesktop(app);
    assert.ok((await sent(page)).includes('log-me-in'));
    // The home shows its panels: recent files, inbox, feeds and the calendar.
    for (const p of ['files', 'inbox', 'feeds', 'calendar']) await page.locator('.home-view-recent-' + p).first().waitFor({ timeout: 30000 });

    await page.evaluate(() => fetch('/api/login/logout', { method: 'POST', headers: { Authorization: 'Bearer ' + localStorage.getItem('desktop-shell:token') } }));
    await page.reload();
    await shellSignIn(page, 'user', 'user-password');
    await page.getByText('Favorites').first().waitFor({ timeout: 60000 });

    // Sign out: one sign-in through the shell lands on home.
    await page.locator('.tss-sidebar-command:not(.tss-sidebar-command-primary):has(.fi-rr-settings)').click();
    await page.getByText('Account', { exact: true }).first().click();
    await page.getByText('Sign out', { exact: true }).click({ timeout: 30000 });
    await shellSignIn(page, 'user', 'user-password');
    await page.getByText('Good', { exact: false }).filter({ hasText: 'Uma' }).first().waitFor({ timeout: 60000 });
    assert.equal(await page.locator('.signin-email').count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop welcome: an empty field is refused; an account is made, confirmed with the mailed code, and the app opens signed in', async () => {
  const app = await start();
  const { page } = app;
  try {
    await page.goto(app.url + 'desktop.html#/desktop/welcome');
    await page.getByText('Get started').first().click({ timeout: 60000 });
    await page.getByText('Sign up with email').first().click();
    await page.getByPlaceholder('Your first name').fill('Ines');
    await page.getByPlaceholder('Your email').fill('ines.moreau@example.org');
    const last = page.getByPlaceholder('Your last name');
    await last.fill('M');
    await last.fill('');
    await page.getByText('This field is required').first().waitFor({ timeout: 10000 });
    assert.ok(await page.locator('button', { hasText: 'Continue' }).first().isDisabled());

    await last.fill('Moreau');
    await page.locator('button', { hasText: 'Continue' }).first().click();
    await page.getByText('We just sent a confirmation code to ines.moreau@example.org').waitFor({ timeout: 20000 });
    const code = /Account code for ines\.moreau@example\.org: (\d{6})/.exec(app.serverOutput())[1];
    await page.locator('.otp-digit input, input.otp-digit').first().click();
    await page.keyboard.type(code);
    await page.locator('button', { hasText: 'Continue' }).first().click();
    await page.getByText('Account confirmed').first().waitFor({ timeout: 20000 });

    await page.goto(app.url + 'desktop.html#/');
    await page.reload();
    await page.getByText('Good', { exact: false }).filter({ hasText: 'Ines' }).first().waitFor({ timeout: 60000 });

    // The intro the first-run wizard ends on shows the search box's key, the one the wizard shows.
    await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/home?show-intro=true'));
    await page.getByText(/^Start using/).first().waitFor({ timeout: 30000 });
    assert.match(await page.getByText('You also get a quick access').locator('xpath=following-sibling::*[1]').innerText(), /ALT\s*\+\s*space/);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop welcome: a known address signs in with email, confirmed with the mailed code', async () => {
  const app = await start();
  const { page } = app;
  try {
    await page.goto(app.url + 'desktop.html#/desktop/welcome');
    await page.getByText('I already have an account').first().click({ timeout: 60000 });
    await page.getByText('Sign in with email').first().click();
    await page.getByPlaceholder('Your email').fill('user@atlas.example');
    await page.locator('button', { hasText: 'Continue' }).first().click();
    await page.getByText('We just sent a confirmation code to user@atlas.example').waitFor({ timeout: 20000 });
    const code = /Account code for user@atlas\.example: (\d{6})/.exec(app.serverOutput())[1];
    await page.locator('.otp-digit input, input.otp-digit').first().click();
    await page.keyboard.type(code);
    await page.locator('button', { hasText: 'Continue' }).first().click();
    await page.getByText('Account confirmed').first().waitFor({ timeout: 20000 });

    await page.goto(app.url + 'desktop.html#/');
    await page.reload();
    await page.getByText('Good', { exact: false }).filter({ hasText: 'Uma' }).first().waitFor({ timeout: 60000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop changelog: the help menu\'s Changelog shows the entries, one after the other', async () => {
  const app = await start();
  const { page } = app;
  try {
    const failed = [];
    page.on('response', r => { if (r.status() >= 400) failed.push(r.url()); });
    await openDesktop(app);
    await page.locator('#app-sidebar .fi-rr-info').last().click();
    await page.getByText('Changelog', { exact: true }).first().click({ timeout: 10000 });
    const modal = page.locator('.tss-modal').last();
    await modal.getByText('Clipboard history').waitFor({ timeout: 20000 });
    await modal.locator('button').last().click();
    await modal.getByText('Home panels').waitFor({ timeout: 10000 });
    assert.deepEqual(failed.filter(u => u.includes('changelog')), []);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop search box: the frameless window shows its box, takes the shell\'s command, and Enter opens the search in the main window; typing lists the hits and the one picked opens there; the shell clears and resets it', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openDesktop(app);
    const box = await shellWindow(app, 'search-box');
    const input = box.locator('.search-box-input input, input.search-box-input').first();
    await input.waitFor({ state: 'visible', timeout: 60000 });
    await box.evaluate(() => desktopShell.push('set-commands', 'parser'));
    await box.waitForFunction(() => document.querySelector('.search-box-input input, input.search-box-input').value === 'parser', null, { timeout: 20000 });
    await input.press('Enter');

    await page.waitForURL(/#\/search\?query=parser/, { timeout: 20000 });
    await page.locator('.rendered-search-result-title').filter({ hasText: 'parser.py' }).first().waitFor({ timeout: 30000 });

    // Typing lists the hits under the box; the one picked with the keyboard opens in the main window.
    await input.fill('');
    await input.pressSequentially('parser');
    const list = box.locator('.search-box-results-container');
    await list.getByText('Search for parser', { exact: true }).waitFor({ timeout: 20000 });
    await list.locator('.rendered-search-result-title').filter({ hasText: 'parser.py' }).first().waitFor({ timeout: 20000 });
    for (let i = 0; i < 10 && !/^parser\.py/.test(await list.locator('.rendered-search-result-active').first().innerText()); i++) await input.press('ArrowDown');
    // The picked result is marked; the key hints are one line in the window.
    assert.notEqual(await list.locator('.rendered-search-result-active').first().evaluate(e => getComputedStyle(e).backgroundColor), 'rgba(0, 0, 0, 0)');
    const hints = await box.locator('.search-box-info-line').boundingBox();
    assert.ok(hints.height < 40 && hints.y + hints.height <= await box.evaluate(() => innerHeight), JSON.stringify(hints));
    await input.press('Enter');
    await page.waitForURL(/#\/node\/F1l3P4rs3rPy000000001a/, { timeout: 20000 });
    await page.getByText('def parse(line)').first().waitFor({ timeout: 20000 });

    // The shell's clear-search-box, and its command to reset the settings, empty the box.
    const value = () => box.evaluate(() => document.querySelector('.search-box-input input, input.search-box-input').value);
    await box.evaluate(() => desktopShell.push('clear-search-box'));
    assert.equal(await value(), '');
    await input.pressSequentially('Kick-off');
    await box.evaluate(() => desktopShell.push('set-commands', 'Set search settings to default values'));
    assert.equal(await value(), '');
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop: the sidebar opens the clipboard history; an empty copy from the shell\'s panel is refused, and a copy it reports is listed', async () => {
  const app = await start();
  const { page } = app;
  try {
    // The history is refreshed over the page's socket, which a timer opens after sign-in: the copy waits until
    // it is made and has had time to connect (nothing is sent on it before the copy to wait for instead).
    const socket = page.waitForEvent('websocket', { predicate: ws => ws.url().includes('/api/ws'), timeout: 60000 });
    await openDesktop(app);
    await page.locator('#app-sidebar').getByText('Clipboard', { exact: true }).click({ timeout: 30000 });
    await page.getByText('CLIPBOARD', { exact: true }).first().waitFor({ timeout: 30000 });

    await socket;
    await page.waitForTimeout(3000);
    await page.getByText('Desktop shell', { exact: true }).click();
    await page.locator('.desktop-shell-report').click();
    await page.locator('.desktop-shell-copy').fill('Invoice 2291 for Halvorsen Ltd');
    await page.locator('.desktop-shell-report').click();
    await page.locator('.app-content.is-shown').getByText('Invoice 2291 for Halvorsen Ltd').first().waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop notes: an image picked in the shell goes into the open note and stays there; a second note takes one from its Insert image button', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openDesktop(app);
    await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/notes'));
    await page.getByText('New Note', { exact: true }).first().click({ timeout: 30000 });
    await page.waitForURL(/#\/node\//, { timeout: 30000 });
    const noteUrl = page.url();
    const editor = page.frameLocator('iframe.squire-editor').first().locator('body');
    await editor.click({ timeout: 30000 });
    await page.keyboard.type('Whiteboard after the review: ');
    const png = 'data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAFklEQVR4AWP4z8DwHwyBNBgwMDAwAAB3Tgf5Vb9PHwAAAABJRU5ErkJggg==';
    await page.evaluate(p => desktopShell.push('image-selected', `<img src="${p}" alt="whiteboard">`), png);
    await editor.locator('img[alt="whiteboard"]').waitFor({ timeout: 10000 });
    await page.waitForTimeout(2000);

    await page.goto(noteUrl);
    await page.reload();
    await editor.locator('img[alt="whiteboard"]').waitFor({ timeout: 60000 });

    await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/notes'));
    await page.getByText('New Note', { exact: true }).first().click({ timeout: 30000 });
    await page.waitForURL(u => u.href !== noteUrl, { timeout: 30000 });
    const shown = page.locator('.app-content.is-shown');
    const [chooser] = await Promise.all([page.waitForEvent('filechooser'), shown.locator('button:has(.fi-rr-picture)').click({ timeout: 30000 })]);
    await chooser.setFiles({ name: 'floor-plan.png', mimeType: 'image/png', buffer: Buffer.from(png.split(',')[1], 'base64') });
    await shown.frameLocator('iframe.squire-editor').locator('img').waitFor({ timeout: 10000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('desktop mail: a reply and a forward each open in a mail window from the account, are sent, and are found in the sent mail; the mail then shows its thread, the forward its attachment; a reply made in the browser opens no mail window', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openDesktop(app);
    const shown = page.locator('.app-content.is-shown');
    for (const action of ['Reply', 'Forward']) {
      await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/node/F1l3M33t1ngEml0000001a'));
      const [win] = await Promise.all([page.context().waitForEvent('page'), page.locator('.app-content.is-shown').getByText(action, { exact: true }).first().click({ timeout: 30000 })]);
      win.on('pageerror', e => app.errors.push(String(e)));
      await win.getByText('Atlas mail').first().waitFor({ timeout: 60000 });
      if (action === 'Forward') {
        await win.locator('.embedded-contact-picker input').first().pressSequentially('Raj');
        await win.locator('.rendered-search-result', { hasText: 'Raj Patel' }).first().waitFor({ timeout: 20000 });
        await win.keyboard.press('Enter');
      }
      await win.locator('.contacts-picker-contact').first().waitFor({ timeout: 20000 });
      await win.getByText('Send', { exact: true }).click();
      await win.waitForEvent('close', { timeout: 20000 });
    }
    await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/node/M41lS3ntF0ld3r0000001a'));
    for (const subject of ['RE: Kick-off meeting', 'FW: Kick-off meeting'])
      await shown.getByText(subject).first().waitFor({ timeout: 30000 });
    // The forward sent has the mail's attachment.
    await shown.getByText('FW: Kick-off meeting').first().click();
    const preview = page.locator('.tss-modal', { hasText: 'From:' });
    await preview.getByText('Attachments:').waitFor({ timeout: 30000 });
    await preview.getByText('quarterly-report.pdf').waitFor();
    await page.keyboard.press('Escape');
    // The mail, answered twice, shows both answers in its thread (drawing it used to end the runtime), also on a new load.
    await page.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/node/F1l3M33t1ngEml0000001a'));
    await page.reload();
    for (const subject of ['RE: Kick-off meeting', 'FW: Kick-off meeting'])
      await shown.locator('.email-in-thread', { hasText: subject }).waitFor({ timeout: 60000 });

    // The same user replies in the browser: the browser's composer opens, the desktop app opens no mail window.
    const mailRequests = () => page.evaluate(() => desktopShell.sent.filter(s => s.channel === 'workspace-request' && s.args[0].What === 'email').length);
    const asked = await mailRequests();
    const web = await (await page.context().browser().newContext()).newPage();
    web.on('pageerror', e => app.errors.push(String(e)));
    await openSignedIn({ ...app, page: web }, 'user', 'user-password');
    await web.evaluate(() => { location.hash = '#/node/F1l3M33t1ngEml0000001a'; });
    await web.locator('.app-content.is-shown').getByText('Reply', { exact: true }).first().click({ timeout: 30000 });
    const composer = web.locator('.tss-modal', { hasText: 'Subject' });
    await composer.locator('.contacts-picker-contact', { hasText: 'Jane Doe' }).waitFor({ timeout: 30000 });
    await composer.getByText('Send', { exact: true }).click();
    await composer.waitFor({ state: 'detached', timeout: 15000 });
    await page.waitForTimeout(2000);
    assert.equal(await mailRequests(), asked);
    assert.equal(page.context().pages().length, 1);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('connect app: the browser copies a workspace token and opens the app; the desktop app connects with the token', async () => {
  const app = await start();
  const { page } = app;
  try {
    await page.context().grantPermissions(['clipboard-read', 'clipboard-write'], { origin: app.url.replace(/\/$/, '') });
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/workspaces/connect-app');
    await page.getByText('Copy token', { exact: true }).first().click({ timeout: 30000 });
    await page.getByText('Copied token').first().waitFor({ timeout: 10000 });
    const token = await page.evaluate(() => navigator.clipboard.readText());
    assert.match(token, /^\w{44}$/);
    await page.getByText(/^Open \w+$/).first().click();
    await page.getByText(/^Launching your \w+ app\.\.\.$/).first().waitFor({ timeout: 10000 });

    // The desktop app is a window of its own.
    const [desktop] = await Promise.all([page.context().waitForEvent('page'), page.evaluate(() => { window.open('about:blank'); })]);
    desktop.on('pageerror', e => app.errors.push(String(e)));
    await openDesktop(app, desktop);
    await desktop.evaluate(() => desktopShell.push('window-set-location', location.pathname + '#/workspaces/connect-app?step=token'));
    const field = desktop.getByPlaceholder('Enter your workspace token here');
    await field.waitFor({ state: 'visible', timeout: 30000 });
    await field.fill(token);
    await desktop.locator('button', { hasText: 'Continue' }).first().click();
    await desktop.getByText('Connected, switching to your new workspace...').first().waitFor({ timeout: 20000 });
    assert.ok((await sent(desktop)).includes('workspaces-switch-to'));
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
