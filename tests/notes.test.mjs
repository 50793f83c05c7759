import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('notes: a new note takes typed text, which is saved, listed, and shown again on opening it from the list and on reopening', async () => {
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

    // The notes list shows it, and a click on it opens it with its text.
    await page.goto(app.url + '#/notes');
    const listed = page.locator('.app-content.is-shown .rendered-search-result', { hasText: 'Call Raj about the parser' })
      .locator('.rendered-search-result-title').first();
    await listed.waitFor({ timeout: 30000 });
    assert.ok(await listed.evaluate(e => { const r = e.getBoundingClientRect(); return e.contains(document.elementFromPoint(r.x + 5, r.y + r.height / 2)); }),
      'the listed note is in sight, not clipped by the list');
    await listed.click();
    await page.frameLocator('.tss-modal iframe.squire-editor').first().getByText('Call Raj about the parser').waitFor({ timeout: 30000 });
    await page.goto(noteUrl);
    await page.reload();
    await editor.getByText('Call Raj about the parser').waitFor({ timeout: 60000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
