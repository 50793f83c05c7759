import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('apps: OneNote\'s Connect opens one dialog; Connect on an available app ends at the free plan\'s upgrade prompt; the inbox lists the seeded emails', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    // With an app listed, the sidebar's Apps header folds the list open and stays on the page (it also opened Available Apps).
    const sidebar = page.locator('#app-sidebar');
    await sidebar.getByText('Google Drive', { exact: true }).waitFor({ state: 'attached', timeout: 30000 });
    await sidebar.getByText('Apps', { exact: true }).click();
    await sidebar.getByText('Google Drive', { exact: true }).waitFor({ timeout: 10000 });
    assert.equal(await page.evaluate(() => location.hash.includes('connect-apps')), false);
    // Mail's + › Other email providers, as the providers beside it, ends at the upgrade prompt.
    const mail = sidebar.locator('.tss-sidebar-nav', { hasText: 'Mail' }).first();
    await mail.locator('.tss-sidebar-btn').first().hover();
    await mail.locator('.tss-sidebar-command:has(.fi-rr-plus)').first().click();
    await page.getByText('Other email providers', { exact: true }).click();
    const upgrade = page.getByText(/^Get \w+ Pro$/).first();
    await upgrade.waitFor({ timeout: 30000 });
    await page.getByText('Not now', { exact: true }).click();
    await upgrade.waitFor({ state: 'detached', timeout: 10000 });

    await page.goto(app.url + '#/spaces/connect-apps');
    // OneNote's Connect opens one dialog (the click also reached the card and opened a second).
    const oneNote = page.locator('button.app-card:visible', { has: page.getByText('OneNote', { exact: true }) });
    await oneNote.getByText('Connect', { exact: true }).click({ timeout: 30000 });
    const howTo = page.locator('.tss-dialog', { hasText: 'How to connect OneNote?' });
    await howTo.first().waitFor({ timeout: 10000 });
    assert.equal(await howTo.count(), 1);
    await howTo.getByText('Ok', { exact: true }).click();
    await howTo.waitFor({ state: 'detached', timeout: 10000 });
    const card = page.locator('button:visible', { has: page.getByText('Google Drive', { exact: true }) });
    await card.getByText('Connect', { exact: true }).first().click({ timeout: 30000 });
    await page.getByText(/^Get \w+ Pro$/).first().waitFor({ timeout: 30000 });
    assert.equal(await page.getByText("It's great to have you as a customer", { exact: false }).count(), 0);
    // Continue lists the plans with their prices.
    await page.getByText('Continue', { exact: false }).first().click();
    await page.getByText('Choose your plan').waitFor({ timeout: 30000 });
    await page.getByText('€ 16.00').waitFor({ timeout: 30000 });

    await page.goto(app.url + '#/inboxes');
    const content = page.locator('.app-content.is-shown');
    await content.getByText('Kick-off meeting').first().waitFor({ timeout: 30000 });
    await content.getByText('Contract dates').first().waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('apps: Configure on a connected app opens its settings; a changed setting is saved and shown after a reload', async () => {
  const app = await start();
  const { page } = app;
  const openEditor = async () => {
    await page.goto(app.url + '#/spaces/connect-apps');
    await page.getByText('Connected Apps', { exact: true }).first().click({ timeout: 30000 });
    const card = page.locator('button.app-card:visible', { has: page.getByText('Google Drive', { exact: true }) });
    await card.getByText('Configure', { exact: true }).click({ timeout: 30000 });
    await page.getByText('Configure Google Drive').waitFor({ timeout: 30000 });
    return page.locator('.tss-modal .tss-label', { hasText: 'Folders' }).locator('input');
  };
  try {
    await openSignedIn(app, 'user', 'user-password');
    const folders = await openEditor();
    assert.equal(await folders.inputValue(), 'My Drive/Projects');
    await folders.fill('My Drive/Reports');
    await page.locator('.tss-modal button', { hasText: 'Save' }).click();
    await page.getByText('Configure Google Drive').waitFor({ state: 'hidden', timeout: 30000 });

    await page.reload();
    await page.getByText('Favorites').first().waitFor({ timeout: 60000 });
    assert.equal(await (await openEditor()).inputValue(), 'My Drive/Reports');
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
