import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('spaces: the seeded spaces are listed, and opening one shows its content', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');

    await page.goto(app.url + '#/spaces');
    const content = page.locator('.app-content.is-shown');
    await content.getByText('Everything on Northwind').first().waitFor({ timeout: 30000 });
    await content.getByText('Project Atlas').first().click();
    await content.getByText('meeting-notes.txt').first().waitFor({ timeout: 30000 });
    assert.match(page.url(), /#\/spaces\/space\?uid=Sp4c3Pr0j3ctAtl4s0001a/);
    assert.ok(await page.getByText('README.md').count() > 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('spaces: a feed opened from the sidebar\'s Feeds shows its items under the Feeds title', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.locator(".tss-sidebar-nav > .tss-sidebar-btn:has-text('Feeds') .tss-sidebar-nav-chevron").click();
    await page.locator('.tss-sidebar-btn', { hasText: 'Docs blog' }).click({ timeout: 30000 });
    const content = page.locator('.app-content.is-shown');
    await content.getByText('Release notes 2.0').first().waitFor({ timeout: 30000 });
    assert.ok(await content.getByText('FEEDS', { exact: true }).count() > 0);
    assert.equal(await content.getByText('APPS', { exact: true }).count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('spaces: a space renamed from its card menu shows its new name in the list and the sidebar at once', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.goto(app.url + '#/spaces');
    const content = page.locator('.app-content.is-shown');
    const card = content.locator('.space-card', { hasText: 'Project Atlas' }).first();
    await card.waitFor({ timeout: 30000 });
    await card.locator('.tss-sidebar-command').last().click();
    await page.locator('.tss-sidebar-btn', { hasText: /^Edit$/ }).last().click();
    const modal = page.locator('.tss-modal').last();
    await modal.locator('input').first().fill('Project Atlas Two');
    await modal.getByText('Save', { exact: true }).click();
    await content.locator('.space-card', { hasText: 'Project Atlas Two' }).waitFor({ timeout: 15000 });
    await page.locator('#app-sidebar').getByText('Project Atlas Two').first().waitFor({ state: 'attached', timeout: 15000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('spaces: #/spaces/new with a name and uids creates a space holding those items and opens it', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.goto(app.url + '#/spaces/new?name=Handpicked&uids=F1l3R34dm3Md0000000001|F1l3N0t3sTxt000000001a');
    const modal = page.locator('.tss-modal').last();
    await modal.getByText('Create', { exact: true }).click();
    await page.waitForURL(/#\/spaces\/space\?uid=/, { timeout: 30000 });
    const content = page.locator('.app-content.is-shown');
    await content.getByText('README.md').first().waitFor({ timeout: 30000 });
    assert.ok(await content.getByText('notes.txt').count() > 0);
    assert.ok(await content.getByText('Handpicked').count() > 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('spaces: a plain member of a shared space is offered Leave Space, not Share', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/spaces');
    const card = page.locator('.app-content.is-shown .space-card', { hasText: 'Project Atlas' }).first();
    await card.waitFor({ timeout: 30000 });
    await card.locator('.tss-sidebar-command').last().click();
    await page.locator('.tss-sidebar-btn', { hasText: 'Leave Space' }).last().waitFor({ timeout: 15000 });
    assert.equal(await page.locator('.tss-sidebar-btn', { hasText: /^Share$/ }).count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
