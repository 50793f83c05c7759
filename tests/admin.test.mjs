import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

let app;
before(async () => { app = await start(); await openSignedIn(app, 'admin', 'admin-password'); });
after(async () => { await app.stop(); });

test('admin: Import Abbreviations refuses an empty one and adds two that #/abbreviations lists', async () => {
  const { page } = app;
  await page.goto(app.url + '#/abbreviations');
  await page.getByText('Comma-separated values').first().waitFor({ timeout: 30000 });
  await page.getByText('Import Abbreviations').click();
  await page.getByText('Import', { exact: true }).click();
  await page.getByText('Each abbreviation needs a short form and what it stands for').waitFor({ timeout: 10000 });
  const rows = page.locator('.abbreviation-row');
  await rows.nth(0).locator('input').nth(0).fill('API');
  await rows.nth(0).locator('input').nth(1).fill('Application programming interface');
  await rows.nth(1).locator('input').nth(0).fill('SLA');
  await rows.nth(1).locator('input').nth(1).fill('Service level agreement');
  await page.getByText('Import', { exact: true }).click();
  for (const t of ['Application programming interface', 'Service level agreement', 'Portable Document Format'])
    await page.locator('.rendered-search-result-title', { hasText: t }).first().waitFor({ timeout: 30000 });
  assert.deepEqual(app.errors, []);
});

test('admin: a field edited from a search result\'s menu is saved and shown after a reload', async () => {
  const { page } = app;
  await page.goto(app.url + '#/home');
  const box = page.locator('input[placeholder="Type a filter or search..."]').first();
  await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 30000 });
  await box.fill('long passwords');
  await box.press('Enter');
  await page.locator('.rendered-search-result-title', { hasText: 'Sign-in page rejects long passwords' }).first().click({ button: 'right', timeout: 30000 });
  await page.getByText('Edit node', { exact: true }).click();
  await page.locator('.tss-modal .tss-label', { hasText: 'Title' }).locator('input').fill('Sign-in page rejects passwords over 64 characters');
  await page.getByText('Save', { exact: true }).click();
  // The results are searched again once it is saved.
  await page.locator('.rendered-search-result-title', { hasText: 'over 64 characters' }).first().waitFor({ timeout: 30000 });
  await page.reload();
  await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 60000 });
  await box.fill('Sign-in page');
  await box.press('Enter');
  await page.locator('.rendered-search-result-title', { hasText: 'over 64 characters' }).first().waitFor({ timeout: 30000 });
  assert.deepEqual(app.errors, []);
});

test('admin: #/edit/:uid opens the node editor on that node; a save shows the node as saved', async () => {
  const { page } = app;
  await page.goto(app.url + '#/edit/0rgN0rthw1ndTr4d3rs001');
  await page.locator('.tss-modal .tss-label', { hasText: 'Name' }).locator('input').fill('Northwind Trading Company', { timeout: 30000 });
  await page.getByText('Save', { exact: true }).click();
  await page.waitForURL(/#\/node\/0rgN0rthw1ndTr4d3rs001/, { timeout: 30000 });
  await page.getByText('Northwind Trading Company').first().waitFor({ timeout: 30000 });
  assert.deepEqual(app.errors, []);
});

test('admin: a token created in the tokens view is listed and revoked', async () => {
  const { page } = app;
  await page.goto(app.url + '#/admin/settings/tokens');
  await page.getByText('Nightly import script').waitFor({ timeout: 30000 });
  await page.locator('.tss-searchablelist-searchrow .tss-btn-primary').click();
  await page.getByText('Library', { exact: true }).click();
  await page.locator('.tss-modal input').first().fill('Report exporter');
  await page.getByText('Create', { exact: true }).click();
  await page.getByText('Token Created').waitFor({ timeout: 10000 });
  // The value shown signs requests in as the admin, until the token is revoked.
  const token = await page.locator('.tss-modal input').last().inputValue();
  const asToken = () => page.evaluate(t => fetch('/api/tokens', { headers: { Authorization: 'Bearer ' + t } }).then(r => r.status), token);
  assert.equal(await asToken(), 200);
  await page.keyboard.press('Escape');
  const card = page.locator('.tss-card', { hasText: 'Report exporter' });
  await card.locator('button').click({ timeout: 10000 });
  await page.getByText('Yes', { exact: true }).click();
  await card.waitFor({ state: 'detached', timeout: 10000 });
  assert.equal(await asToken(), 401);
  assert.equal(await page.locator('.tss-card', { hasText: 'Nightly import script' }).count(), 1);
  assert.deepEqual(app.errors, []);
});
