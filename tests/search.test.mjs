import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('search: a query typed in the home search box lists the matching seeded nodes', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    const box = page.locator('input[placeholder="Type a filter or search..."]').first();
    await box.waitFor({ timeout: 30000 });
    // Home is drawn twice at start, and a replaced page stays in the DOM for a moment: type once it has gone.
    await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1);
    await box.fill('parser');
    await box.press('Enter');
    const titles = page.locator('.rendered-search-result-title');
    for (const t of ['parser.py', 'README.md', 'meeting-notes.txt', 'Parser review'])
      await titles.filter({ hasText: t }).first().waitFor({ timeout: 30000 });
    assert.equal(await titles.filter({ hasText: 'atlas-logo.png' }).count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
