import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('notes: a new note takes typed text, which is saved and shown again on reopening', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');

    await page.goto(app.url + '#/notes');
    await page.getByText('New Note', { exact: true }).first().click();
    await page.waitForURL(/#\/node\//, { timeout: 30000 });
    const noteUrl = page.url();
    const editor = page.frameLocator('iframe.squire-editor').first().locator('body');
    await editor.click({ timeout: 30000 });
    await page.keyboard.type('Call Raj about the parser');
    await page.waitForTimeout(2000);

    await page.goto(app.url + '#/notes');
    await page.getByText('Call Raj about the parser').first().waitFor({ timeout: 30000 });
    await page.goto(noteUrl);
    await page.reload();
    await editor.getByText('Call Raj about the parser').waitFor({ timeout: 60000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
