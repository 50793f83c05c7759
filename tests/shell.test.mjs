import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('shell: a collapsed sidebar stays collapsed across navigation and reload', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    const sidebar = page.locator('#app-sidebar');
    await sidebar.locator('.tss-sidebar-command:has([class*=fi-rr-sidebar])').first().click();
    assert.ok(await sidebar.evaluate(e => e.classList.contains('tss-sidebar-closed')));
    await page.locator('#app-sidebar .tss-sidebar-btn:has(.fi-rr-globe)').first().click();
    await page.waitForURL(/#\/spaces$/);
    await page.locator('.app-content.is-shown').getByText('Project Atlas').first().waitFor({ timeout: 30000 });
    assert.ok(await sidebar.evaluate(e => e.classList.contains('tss-sidebar-closed')));
    await page.reload();
    await page.locator('.app-content.is-shown').getByText('Project Atlas').first().waitFor({ timeout: 30000 });
    assert.ok(await page.locator('#app-sidebar').evaluate(e => e.classList.contains('tss-sidebar-closed')));
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('shell: the command palette shows each command\'s letter, and typing it runs the command', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.keyboard.press('Control+k');
    const teams = page.locator('.commands-bar .command-definition', { hasText: 'Teams' });
    await teams.waitFor({ timeout: 15000 });
    assert.equal(await teams.locator('.key-shortcut').innerText(), 'T');
    await page.keyboard.press('t');
    await page.keyboard.press('Tab');
    await page.waitForURL(/#\/teams/, { timeout: 15000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('shell: when the system switches from dark to light the page turns light', async () => {
  const app = await start();
  const { page } = app;
  try {
    await page.emulateMedia({ colorScheme: 'dark' });
    await openSignedIn(app, 'admin', 'admin-password');
    const background = () => page.evaluate(() => getComputedStyle(document.getElementById('app-sidebar')).backgroundColor);
    const dark = await background();
    await page.emulateMedia({ colorScheme: 'light' });
    await page.waitForFunction(d => getComputedStyle(document.getElementById('app-sidebar')).backgroundColor !== d, dark, { timeout: 15000 });
    const [r, g, b] = (await background()).match(/\d+/g).map(Number);
    assert.ok(r + g + b > 600, `light sidebar background, got ${r},${g},${b}`);
    assert.ok(!(await page.evaluate(() => document.body.classList.contains('tss-dark-mode'))));
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
